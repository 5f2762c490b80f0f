// Stand-in for the Revit API enumerations (Autodesk.Revit.DB): only the members the project and the stand-in's model use.
namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Members after each explicit value count on by one, a numbering of this stub's own. Revit
    /// gives these categories other, non-consecutive values (OST_Walls is -2000011 there), so an
    /// integer taken from Revit maps to a different member here.
    /// </summary>
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_RvtLinks = -2000055,
        OST_Walls = -2000100, OST_Floors, OST_Roofs, OST_Levels, OST_Grids, OST_Views, OST_Sheets, OST_Viewports,
        OST_Rooms, OST_Areas, OST_MEPSpaces, OST_RoomTags, OST_AreaTags, OST_MEPSpaceTags,
        OST_VolumeOfInterest, OST_Elev, OST_SketchLines, OST_Lines, OST_CurtainGrids, OST_CurtainWallMullions,
        OST_CurtainWallPanels, OST_Viewers, OST_WallTags,
        OST_Furniture, OST_Casework, OST_SpecialityEquipment, OST_GenericModel, OST_IOSModelGroups
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        CURVE_ELEM_LENGTH = -1000100, WALL_HEIGHT_TYPE, WALL_TOP_OFFSET, WALL_USER_HEIGHT_PARAM, WALL_BASE_OFFSET,
        LEVEL_UP_TO_LEVEL, VIEWER_VOLUME_OF_INTEREST_CROP, ROOM_NAME, ROOM_NUMBER, ROOM_HEIGHT, ROOM_AREA, RECT_MULLION_WIDTH1, RECT_MULLION_WIDTH2, WALL_ATTR_ROOM_BOUNDING
    }

    public enum BuiltInParameterGroup { INVALID = -1, PG_DATA = -5000100 }

    public enum ParameterType { Invalid, Text, Integer, Number, Length, Area, Volume, Angle, URL, Material, YesNo }

    public enum StorageType { None, Integer, Double, String, ElementId }

    public enum ViewType { FloorPlan = 1, CeilingPlan, EngineeringPlan, AreaPlan, Elevation, ThreeD, DrawingSheet, Section, Detail, DraftingView }

    public enum ViewFamily { Invalid, FloorPlan, CeilingPlan, StructuralPlan, AreaPlan, Elevation, ThreeDimensional, Section, Detail, Drafting }

    public enum ViewDuplicateOption { Duplicate, WithDetailing, AsDependent }

    public enum WallKind { Basic, Curtain }

    public enum ShellLayerType { Exterior, Interior }

    public enum FindReferenceTarget { Element, Face }

    public enum ElementReferenceType { REFERENCE_TYPE_NONE, REFERENCE_TYPE_LINEAR, REFERENCE_TYPE_SURFACE }

    public enum BooleanOperationsType { Union }

    public enum SetComparisonResult { Disjoint = 2, Overlap = 4, Subset = 8, Superset = 16, Equal = 64 }

    public enum SpatialElementBoundaryLocation { Finish, Center }

    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed }

    public enum FailureProcessingResult { Continue, ProceedWithCommit, ProceedWithRollBack }

    public enum UnitSystem { Imperial, Metric }

    public enum DisplayStyle { Wireframe, HLR, Shading, ShadingWithEdges, FlatColors }

    public enum TagMode { TM_ADDBY_CATEGORY }

    public enum TagOrientation { Horizontal, Vertical }
}
