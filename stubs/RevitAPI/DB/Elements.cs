// Stand-in for Revit model elements (Autodesk.Revit.DB and its Architecture/Mechanical/IFC namespaces): locations, walls and joins, floors, roofs, levels, grids, curtain grids, sketches, links, rooms, tags, colours.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Architecture;

namespace Autodesk.Revit.DB
{
    public abstract partial class Location
    {
        internal Element owner;
        internal abstract void Apply(Transform transform);
        internal Location Clone() => (Location)MemberwiseClone();
        internal Location CloneFor(Element element) { var c = Clone(); c.owner = element; return c; }
    }

    public partial class LocationPoint : Location
    {
        internal LocationPoint(Element owner, XYZ point) { this.owner = owner; Point = point; }
        public XYZ Point { get; private set; }
        public double Rotation { get; private set; }
        internal override void Apply(Transform transform)
        {
            Point = transform.OfPoint(Point);
            var x = transform.BasisX;
            Rotation += Math.Atan2(x.Y, x.X);
        }
    }

    /// <summary>A curve location; at each end, the walls whose end or curve touches it are joined there, in an order that can be set.</summary>
    public partial class LocationCurve : Location
    {
        Curve curve;
        ElementId[][] joinOrder = { new ElementId[0], new ElementId[0] };
        internal LocationCurve(Element owner, Curve curve) { this.owner = owner; this.curve = curve; }
        public Curve Curve
        {
            get => curve;
            set { owner.Document.CheckModifiable(); curve = value ?? throw new Exceptions.ArgumentNullException("Curve"); }
        }
        internal override void Apply(Transform transform) => curve = curve.CreateTransformed(transform);

        List<Element> Joined(int end)
        {
            var p = curve.GetEndPoint(end);
            var found = owner.Document.All.Where(e => e is Wall && e.Location is LocationCurve lc &&
                (e == owner || lc.curve.GetEndPoint(0).IsAlmostEqualTo(p, 1e-6) || lc.curve.GetEndPoint(1).IsAlmostEqualTo(p, 1e-6) || lc.curve.Distance(p) < 1e-6)).ToList();
            if (found.Count < 2) return new List<Element>();
            var order = joinOrder[end].ToList();
            return found.OrderBy(e => order.Contains(e.Id) ? order.IndexOf(e.Id) : order.Count).ThenBy(e => e.Id.IntegerValue).ToList();
        }

        public ElementArray get_ElementsAtJoin(int end)
        {
            var array = new ElementArray();
            Joined(end).ForEach(array.Append);
            return array;
        }

        public void set_ElementsAtJoin(int end, ElementArray elements)
        {
            owner.Document.CheckModifiable();
            var current = Joined(end);
            var ids = elements.items.Select(e => e.Id).ToArray();
            if (current.Count != ids.Length || current.Any(e => !ids.Contains(e.Id)))
                throw new Exceptions.ArgumentException("The elements are not the elements joined at this end.");
            var p = curve.GetEndPoint(end);
            foreach (var lc in current.Select(e => (LocationCurve)e.Location))
                for (int i = 0; i < 2; i++)
                    if (lc == this ? i == end : lc.curve.GetEndPoint(i).IsAlmostEqualTo(p, 1e-6))
                        lc.joinOrder = i == 0 ? new[] { ids, lc.joinOrder[1] } : new[] { lc.joinOrder[0], ids };
        }
    }

    public partial class HostObject : Element
    {
        internal HostObject(Document document, BuiltInCategory category) : base(document, category) { }
    }

    public partial class HostObjAttributes : ElementType
    {
        internal HostObjAttributes(Document document, BuiltInCategory category) : base(document, category) { }
        // Host part (not Revit API): the slab thickness of a floor or roof type (Revit keeps it in the compound structure).
        public double Thickness { get; set; }
    }

    public partial class WallType : HostObjAttributes
    {
        internal WallType(Document document) : base(document, BuiltInCategory.OST_Walls) { }
        public WallKind Kind { get; internal set; }
        // Host part (not Revit API): setter, as the type's compound structure sets the width.
        public double Width { get; set; }
    }

    public partial class FloorType : HostObjAttributes { internal FloorType(Document document) : base(document, BuiltInCategory.OST_Floors) { } }

    /// <summary>A wall: a box along its location curve, type width wide, from its base to its top constraint or unconnected height.</summary>
    public partial class Wall : HostObject
    {
        internal bool flipped;
        internal ElementId sketchId = ElementId.InvalidElementId;

        internal Wall(Document document, double height, double baseOffset) : base(document, BuiltInCategory.OST_Walls)
        {
            AddParameter(BuiltInParameter.CURVE_ELEM_LENGTH, "Length", StorageType.Double, null, true).compute = p => ((Wall)p.Element).Curve.Length;
            AddParameter(BuiltInParameter.WALL_BASE_OFFSET, "Base Offset", StorageType.Double, baseOffset);
            AddParameter(BuiltInParameter.WALL_HEIGHT_TYPE, "Top Constraint", StorageType.ElementId, ElementId.InvalidElementId);
            AddParameter(BuiltInParameter.WALL_TOP_OFFSET, "Top Offset", StorageType.Double, 0.0);
            AddParameter(BuiltInParameter.WALL_ATTR_ROOM_BOUNDING, "Room Bounding", StorageType.Integer, 1);
            var h = AddParameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM, "Unconnected Height", StorageType.Double, height);
            h.compute = p => ((Wall)p.Element).TopLevel != null ? ((Wall)p.Element).TopZ - ((Wall)p.Element).BaseZ : p.value;
            h.readOnlyWhen = p => ((Wall)p.Element).TopLevel != null;
        }

        /// <summary>
        /// The structural argument is ignored in this stub, unlike Revit, where setting it makes
        /// the new wall structural.
        /// </summary>
        public static Wall Create(Document document, Curve curve, ElementId wallTypeId, ElementId levelId, double height, double offset, bool flip, bool structural)
        {
            var level = document.GetElement(levelId) as Level ?? throw new Exceptions.ArgumentException("levelId is not a level.");
            var type = document.GetElement(wallTypeId) as WallType ?? throw new Exceptions.ArgumentException("wallTypeId is not a wall type.");
            var wall = document.Add(new Wall(document, height, offset) { LevelId = levelId, typeId = wallTypeId, flipped = flip });
            var z = level.Elevation + offset - curve.GetEndPoint(0).Z;
            wall.Location = new LocationCurve(wall, curve.CreateTransformed(Transform.CreateTranslation(new XYZ(0, 0, z))));
            if (type.Kind == WallKind.Curtain) document.Add(new Panel(document) { parentId = wall.Id });
            return wall;
        }

        internal Curve Curve => ((LocationCurve)Location).Curve;
        internal Level TopLevel => Document.GetElement(get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE).AsElementId()) as Level;
        internal double BaseZ => ((Document.GetElement(LevelId) as Level)?.Elevation ?? 0) + get_Parameter(BuiltInParameter.WALL_BASE_OFFSET).AsDouble();
        internal double TopZ => TopLevel != null
            ? TopLevel.Elevation + get_Parameter(BuiltInParameter.WALL_TOP_OFFSET).AsDouble()
            : BaseZ + (double)get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).value;

        public WallType WallType => Document.GetElement(typeId) as WallType;
        public double Width => WallType.Width;
        public bool Flipped => flipped;
        public ElementId StackedWallOwnerId => parentId;
        public CurtainGrid CurtainGrid => WallType.Kind == WallKind.Curtain ? new CurtainGrid(this) : null;
        public ElementId SketchId => sketchId;

        /// <summary>Exterior direction: left of the curve's direction at its middle, reversed when flipped.</summary>
        public XYZ Orientation => LeftAt(Curve.ComputeDerivatives(0.5, true).BasisX) * (flipped ? -1 : 1);
        static XYZ LeftAt(XYZ tangent) => new XYZ(-tangent.Y, tangent.X, 0).Normalize();

        public Sketch CreateProfileSketch()
        {
            if (sketchId != ElementId.InvalidElementId) throw new Exceptions.InvalidOperationException("The wall already has a profile sketch.");
            XYZ a = Curve.GetEndPoint(0), b = Curve.GetEndPoint(1), up = new XYZ(0, 0, TopZ - BaseZ);
            var sketch = Document.Add(new Sketch(Document) { parentId = Id, loops = new[] { GeometryMath.Loop(new[] { a, b, b + up, a + up }) } });
            sketchId = sketch.Id;
            return sketch;
        }

        internal override IEnumerable<GeometryObject> Geometry(Options options)
        {
            double w = WallType?.Width ?? 0, h = TopZ - BaseZ;
            if (w <= 0 || h <= 0) yield break;
            var left = new List<XYZ>(); var right = new List<XYZ>();
            foreach (var p in Curve.Tessellate())
            {
                var n = LeftAt(Curve.ComputeDerivatives(Curve.Project(p).Parameter, false).BasisX) * (w / 2);
                var q = new XYZ(p.X, p.Y, BaseZ);
                left.Add(q + n); right.Insert(0, q - n);
            }
            yield return GeometryCreationUtilities.CreateExtrusionGeometry(new[] { GeometryMath.Loop(left.Concat(right).ToList()) }, XYZ.BasisZ, h);
        }

        /// <summary>Side faces of the wall's solid: exterior on the Orientation side.</summary>
        internal IList<Reference> SideFaces(ShellLayerType side)
        {
            var solid = Geometry(null).OfType<Solid>().FirstOrDefault();
            if (solid == null) return new List<Reference>();
            var sign = (side == ShellLayerType.Exterior ? 1 : -1) * (flipped ? -1 : 1);
            return solid.faces.Where(f =>
            {
                var c = f.Centroid(); var pr = Curve.Project(new XYZ(c.X, c.Y, Curve.GetEndPoint(0).Z));
                var d = new XYZ(c.X, c.Y, 0) - new XYZ(pr.XYZPoint.X, pr.XYZPoint.Y, 0);
                return Math.Abs(f.FaceNormal.Z) < 1e-9 && d.DotProduct(LeftAt(Curve.ComputeDerivatives(pr.Parameter, false).BasisX)) * sign > 1e-9;
            }).Select(f => new Reference(this) { ElementReferenceType = ElementReferenceType.REFERENCE_TYPE_SURFACE, geometry = f }).ToList();
        }
    }

    public static partial class HostObjectUtils
    {
        public static IList<Reference> GetSideFaces(HostObject hostObject, ShellLayerType shellLayer) =>
            hostObject is Wall w ? w.SideFaces(shellLayer) : throw new Exceptions.ArgumentException("The host object is not a wall.");
    }

    /// <summary>A slab from its sketch's profile: floors hang below their level, roofs stand on it.</summary>
    public partial class Floor : HostObject
    {
        internal Floor(Document document) : base(document, BuiltInCategory.OST_Floors) { }
        internal ElementId sketchId = ElementId.InvalidElementId;
        public ElementId SketchId => sketchId;

        /// <summary>
        /// This stub checks only the level and the type; Revit also throws when the profile loops
        /// cannot form a valid boundary, for example when the list is empty, a loop is open or not
        /// horizontal, or loops intersect.
        /// </summary>
        public static Floor Create(Document document, IList<CurveLoop> profile, ElementId floorTypeId, ElementId levelId)
        {
            if (!(document.GetElement(levelId) is Level)) throw new Exceptions.ArgumentException("levelId is not a level.");
            if (!(document.GetElement(floorTypeId) is FloorType)) throw new Exceptions.ArgumentException("floorTypeId is not a floor type.");
            var floor = document.Add(new Floor(document) { typeId = floorTypeId, LevelId = levelId });
            floor.sketchId = document.Add(new Sketch(document) { parentId = floor.Id, loops = profile.Select(CurveLoop.CreateViaCopy).ToArray() }).Id;
            return floor;
        }

        internal override IEnumerable<GeometryObject> Geometry(Options options) =>
            Slab(this, sketchId, ((HostObjAttributes)Document.GetElement(typeId)).Thickness, -1);

        internal static IEnumerable<GeometryObject> Slab(Element e, ElementId sketchId, double thickness, int direction)
        {
            var z = ((Level)e.Document.GetElement(e.LevelId)).Elevation;
            var loops = ((Sketch)e.Document.GetElement(sketchId)).loops
                .Select(l => { var c = CurveLoop.CreateViaCopy(l); c.Transform(Transform.CreateTranslation(new XYZ(0, 0, z - l.First().GetEndPoint(0).Z))); return c; }).ToList();
            if (thickness > 0) yield return GeometryCreationUtilities.CreateExtrusionGeometry(loops, XYZ.BasisZ * direction, thickness);
        }
    }

    public partial class RoofBase : HostObject { internal RoofBase(Document document) : base(document, BuiltInCategory.OST_Roofs) { } }

    public partial class Level : Element
    {
        internal double elevation;
        internal Level(Document document) : base(document, BuiltInCategory.OST_Levels)
        {
            AddParameter(BuiltInParameter.LEVEL_UP_TO_LEVEL, "Story Above", StorageType.ElementId, ElementId.InvalidElementId).compute = p =>
                (ElementId)p.value != ElementId.InvalidElementId ? p.value
                : p.Element.Document.All.OfType<Level>().Where(l => l.elevation > ((Level)p.Element).elevation).OrderBy(l => l.elevation).FirstOrDefault()?.Id ?? ElementId.InvalidElementId;
        }

        public static Level Create(Document document, double elevation)
        {
            var n = document.All.OfType<Level>().Count() + 1;
            while (document.All.OfType<Level>().Any(l => l.name == "Level " + n)) n++;
            return document.Add(new Level(document) { elevation = elevation, name = "Level " + n });
        }

        public double Elevation => elevation;
        /// <summary>
        /// This stub returns the same stored value for both elevations; in Revit, ProjectElevation
        /// is measured from the project origin whatever the level's elevation base, so it can
        /// differ from Elevation.
        /// </summary>
        public double ProjectElevation => elevation;

        /// <summary>The level's datum spans the model in plan, at its elevation.</summary>
        public override BoundingBoxXYZ get_BoundingBox(View view)
        {
            var box = GeometryMath.Box(Document.All.Where(e => !(e is Level) && !(e is View) && e.OwnerViewId == ElementId.InvalidElementId).SelectMany(e => e.GeometryPoints(new Options())))
                      ?? new BoundingBoxXYZ();
            return new BoundingBoxXYZ { Min = new XYZ(box.Min.X, box.Min.Y, elevation), Max = new XYZ(box.Max.X, box.Max.Y, elevation) };
        }
    }

    public partial class Grid : Element
    {
        internal Grid(Document document) : base(document, BuiltInCategory.OST_Grids) { }
        public Curve Curve => ((LocationCurve)Location).Curve;
        public static Grid Create(Document document, Line line)
        {
            var grid = document.Add(new Grid(document) { name = (document.All.OfType<Grid>().Count() + 1).ToString() });
            grid.Location = new LocationCurve(grid, line.Clone());
            return grid;
        }
        internal override IEnumerable<GeometryObject> Geometry(Options options) { yield return Curve.Clone(); }
    }

    public partial class CurveElement : Element
    {
        internal ElementId sketchPlaneId = ElementId.InvalidElementId;
        internal CurveElement(Document document, BuiltInCategory category) : base(document, category) { }
        public Curve GeometryCurve => ((LocationCurve)Location).Curve;
        internal override IEnumerable<GeometryObject> Geometry(Options options) { yield return GeometryCurve.Clone(); }
    }

    public partial class ModelCurve : CurveElement { internal ModelCurve(Document document) : base(document, BuiltInCategory.OST_Lines) { } }
    public partial class ModelLine : ModelCurve { internal ModelLine(Document document) : base(document) { } }

    public partial class Sketch : Element
    {
        internal IList<CurveLoop> loops = new CurveLoop[0];
        internal Sketch(Document document) : base(document, BuiltInCategory.OST_SketchLines) { }
    }

    public partial class SketchPlane : Element
    {
        internal Plane plane;
        internal SketchPlane(Document document) : base(document, BuiltInCategory.INVALID) { }
        public Plane GetPlane() => Plane.CreateByOriginAndBasis(plane.Origin, plane.XVec, plane.YVec);
        public static SketchPlane Create(Document document, Plane plane) =>
            document.Add(new SketchPlane(document) { plane = Plane.CreateByOriginAndBasis(plane.Origin, plane.XVec, plane.YVec), name = "Plane" });
        public static SketchPlane Create(Document document, ElementId levelId)
        {
            var level = document.GetElement(levelId) as Level ?? throw new Exceptions.ArgumentException("levelId is not a level.");
            var sp = Create(document, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, level.Elevation)));
            sp.name = level.Name;
            return sp;
        }
        public static SketchPlane Create(Document document, Reference planarFaceReference)
        {
            var e = document.GetElement(planarFaceReference.ElementId);
            if (e is Level) return Create(document, e.Id);
            if (!(planarFaceReference.geometry is PlanarFace face)) throw new Exceptions.ArgumentException("The reference is not a planar face.");
            return Create(document, Plane.CreateByOriginAndBasis(face.Origin, face.XVector, face.YVector));
        }
    }

    public partial class ProjectPosition
    {
        public ProjectPosition(double ew, double ns, double elevation, double angle) { EastWest = ew; NorthSouth = ns; Elevation = elevation; Angle = angle; }
        public double EastWest { get; set; }
        public double NorthSouth { get; set; }
        public double Elevation { get; set; }
        public double Angle { get; set; }
    }

    /// <summary>Shared coordinates: the project's offset and its angle from true north.</summary>
    public partial class ProjectLocation : Element
    {
        internal ProjectPosition position;
        internal ProjectLocation(Document document) : base(document, BuiltInCategory.INVALID) { }
        public ProjectPosition GetProjectPosition(XYZ point)
        {
            var p = Transform.CreateRotation(XYZ.BasisZ, position.Angle).OfPoint(point);
            return new ProjectPosition(position.EastWest + p.X, position.NorthSouth + p.Y, position.Elevation + p.Z, position.Angle);
        }
    }

    public partial class Instance : Element
    {
        internal Transform transform = Transform.Identity;
        internal Instance(Document document, BuiltInCategory category) : base(document, category) { }
        public Transform GetTotalTransform() => new Transform(transform);
        internal override void Place(Transform t) { transform = t.Multiply(transform); base.Place(t); }
    }

    public partial class RevitLinkInstance : Instance
    {
        internal Document linkDocument;
        internal RevitLinkInstance(Document document) : base(document, BuiltInCategory.OST_RvtLinks) { }
        public Document GetLinkDocument() => linkDocument;

        // Host part (not Revit API): loads another open document as a link placed by the transform (Revit links a file through a RevitLinkType).
        public static RevitLinkInstance Create(Document document, Document linkDocument, Transform transform)
        {
            var link = document.Add(new RevitLinkInstance(document) { linkDocument = linkDocument, transform = new Transform(transform), name = linkDocument.Title });
            return link;
        }
    }

    public partial class FamilySymbol : ElementType { internal FamilySymbol(Document document, BuiltInCategory category) : base(document, category) { } }

    public partial class FamilyInstance : Instance
    {
        internal FamilyInstance(Document document, BuiltInCategory category) : base(document, category) { }
        public bool Invisible { get; internal set; }
    }

    /// <summary>Room, area or space: its boundary loops are part of the model; area and shell derive from them.</summary>
    public partial class SpatialElement : Element
    {
        internal IList<CurveLoop> boundary = new CurveLoop[0];
        internal double baseOffset;
        internal SpatialElement(Document document, BuiltInCategory category) : base(document, category)
        {
            AddParameter(BuiltInParameter.ROOM_NAME, "Name", StorageType.String, category == BuiltInCategory.OST_Rooms ? "Room" : category == BuiltInCategory.OST_Areas ? "Area" : "Space");
            AddParameter(BuiltInParameter.ROOM_NUMBER, "Number", StorageType.String, "");
            AddParameter(BuiltInParameter.ROOM_HEIGHT, "Unbounded Height", StorageType.Double, 8.0);
            AddParameter(BuiltInParameter.ROOM_AREA, "Area", StorageType.Double, null, true).compute = p => ((SpatialElement)p.Element).Area;
        }

        public override string Name { get => get_Parameter(BuiltInParameter.ROOM_NAME).AsString(); set => get_Parameter(BuiltInParameter.ROOM_NAME).Set(value); }
        public string Number { get => get_Parameter(BuiltInParameter.ROOM_NUMBER).AsString(); set => get_Parameter(BuiltInParameter.ROOM_NUMBER).Set(value); }
        public Level Level => Document.GetElement(LevelId) as Level;
        public double Area => boundary.Select((l, i) => Math.Abs(GeometryMath.Newell(l.Points()).Z) / 2 * (i == 0 ? 1 : -1)).Sum();

        // Host part (not Revit API): the boundary loops (outer first) that Revit would find from the walls around the room.
        public void SetBoundary(IList<CurveLoop> loops) { Document.CheckModifiable(); boundary = loops.Select(CurveLoop.CreateViaCopy).ToArray(); }

        /// <summary>
        /// The options are ignored in this stub, so segments always follow the stored loops. In
        /// Revit, SpatialElementBoundaryLocation picks which wall face or centre line the segments
        /// follow. Each segment's element is the first wall whose curve lies within half its width
        /// of the segment's midpoint, not the element Revit found bounding the room.
        /// </summary>
        public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options) =>
            boundary.Select(l => (IList<BoundarySegment>)l.Select(c => new BoundarySegment(c.Clone(), Document.All.OfType<Wall>()
                .FirstOrDefault(w => w.Curve.Distance(c.Evaluate(0.5, true)) <= w.Width / 2 + 1e-6)?.Id ?? ElementId.InvalidElementId)).ToList()).ToList();

        internal Solid Shell()
        {
            if (boundary.Count == 0 || Level == null) return null;
            var loops = boundary.Select(l => { var c = CurveLoop.CreateViaCopy(l); c.Transform(Transform.CreateTranslation(new XYZ(0, 0, Level.Elevation + baseOffset - l.First().GetEndPoint(0).Z))); return c; }).ToList();
            return GeometryCreationUtilities.CreateExtrusionGeometry(loops, XYZ.BasisZ, get_Parameter(BuiltInParameter.ROOM_HEIGHT).AsDouble());
        }

        public override BoundingBoxXYZ get_BoundingBox(View view) => Shell()?.GetBoundingBox();
    }

    public partial class BoundarySegment
    {
        readonly Curve curve;
        internal BoundarySegment(Curve curve, ElementId elementId) { this.curve = curve; ElementId = elementId; }
        public ElementId ElementId { get; }
        public Curve GetCurve() => curve.Clone();
    }

    public partial class SpatialElementBoundaryOptions
    {
        public SpatialElementBoundaryLocation SpatialElementBoundaryLocation { get; set; } = SpatialElementBoundaryLocation.Finish;
        public bool StoreFreeBoundaryFaces { get; set; }
    }

    public partial class Area : SpatialElement { internal Area(Document document) : base(document, BuiltInCategory.OST_Areas) { } }

    public partial class SpatialElementTag : Element
    {
        internal SpatialElementTag(Document document, BuiltInCategory category) : base(document, category) { }
    }

    public partial class AreaTag : SpatialElementTag { internal AreaTag(Document document) : base(document, BuiltInCategory.OST_AreaTags) { } }

    public partial class IndependentTag : Element
    {
        internal IndependentTag(Document document) : base(document, BuiltInCategory.INVALID) { }
        /// <summary>
        /// This stub ignores addLeader, tagMode and tagOrientation, and keeps only the view, the
        /// tagged element and the point. Revit uses them to add a leader, choose what kind of tag
        /// is placed and orient the tag.
        /// </summary>
        public static IndependentTag Create(Document document, ElementId ownerDBViewId, Reference referenceToTag, bool addLeader, TagMode tagMode, TagOrientation tagOrientation, XYZ pnt)
        {
            if (!(document.GetElement(ownerDBViewId) is View)) throw new Exceptions.ArgumentException("ownerDBViewId is not a view.");
            var tag = document.Add(new IndependentTag(document) { parentId = referenceToTag.ElementId, OwnerViewId = ownerDBViewId });
            tag.Location = new LocationPoint(tag, pnt);
            return tag;
        }
    }

    public partial class LinkElementId
    {
        public LinkElementId(ElementId hostElementId) { HostElementId = hostElementId; }
        public ElementId HostElementId { get; }
    }

    public partial class Rectangle
    {
        public Rectangle(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public int Left { get; }
        public int Top { get; }
        public int Right { get; }
        public int Bottom { get; }
    }

    public partial class Color
    {
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }
        public byte Red { get; set; }
        public byte Green { get; set; }
        public byte Blue { get; set; }
    }

    public partial class ColorWithTransparency
    {
        readonly uint red, green, blue, transparency;
        public ColorWithTransparency(uint red, uint green, uint blue, uint transparency) { this.red = red; this.green = green; this.blue = blue; this.transparency = transparency; }
        public uint GetRed() => red;
        public uint GetGreen() => green;
        public uint GetBlue() => blue;
        public uint GetTransparency() => transparency;
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public partial class Room : SpatialElement
    {
        internal Room(Document document) : base(document, BuiltInCategory.OST_Rooms) { }
        public double UnboundedHeight => get_Parameter(BuiltInParameter.ROOM_HEIGHT).AsDouble();
        public double BaseOffset { get => baseOffset; set { Document.CheckModifiable(); baseOffset = value; } }
        public GeometryElement ClosedShell => new GeometryElement(Shell() is Solid s ? new GeometryObject[] { s } : new GeometryObject[0]);
    }

    public partial class RoomTag : SpatialElementTag
    {
        internal RoomTag(Document document) : base(document, BuiltInCategory.OST_RoomTags) { }
    }

    public partial class RoomFilter : ElementSlowFilter { internal override bool Passes(Element element) => element is Room; }
    public partial class RoomTagFilter : ElementSlowFilter { internal override bool Passes(Element element) => element is RoomTag; }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public partial class Space : SpatialElement { internal Space(Document document) : base(document, BuiltInCategory.OST_MEPSpaces) { } }
    public partial class SpaceTag : SpatialElementTag { internal SpaceTag(Document document) : base(document, BuiltInCategory.OST_MEPSpaceTags) { } }
    public partial class SpaceFilter : ElementSlowFilter { internal override bool Passes(Element element) => element is Space; }
    public partial class SpaceTagFilter : ElementSlowFilter { internal override bool Passes(Element element) => element is SpaceTag; }
}

namespace Autodesk.Revit.DB.IFC
{
    public static partial class ExporterIFCUtils
    {
        /// <summary>A wall has an elevation profile when its profile sketch was edited (it has one).</summary>
        public static bool HasElevationProfile(Wall wall) => wall.SketchId != ElementId.InvalidElementId;
    }
}
