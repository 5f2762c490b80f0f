// Stand-in for the Revit application (Autodesk.Revit.ApplicationServices), its exceptions (Autodesk.Revit.Exceptions) and creation document (Autodesk.Revit.Creation).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        // Host part (not Revit API): starts the application.
        public Application() { }

        internal readonly List<Document> documents = new List<Document>();
        public string SharedParametersFilename { get; set; } = "";

        public DefinitionFile OpenSharedParameterFile() =>
            string.IsNullOrEmpty(SharedParametersFilename) || !File.Exists(SharedParametersFilename) ? null : DefinitionFile.Load(SharedParametersFilename);

        /// <summary>A new project holding what a project template brings: the location, wall, floor and view family types.</summary>
        public Document NewProjectDocument(UnitSystem unitSystem)
        {
            // The unitSystem argument is ignored here, so metric and imperial projects come out
            // the same, while in Revit it picks the new project's units.
            var doc = new Document(this, "Project" + (documents.Count + 1), false);
            documents.Add(doc);
            doc.Seed(new ProjectLocation(doc) { name = "Internal", position = new ProjectPosition(0, 0, 0, 0) });
            doc.Seed(new WallType(doc) { name = "Generic - 8\"", Kind = WallKind.Basic, Width = 8.0 / 12 });
            doc.Seed(new WallType(doc) { name = "Curtain Wall", Kind = WallKind.Curtain, Width = 0 });
            doc.Seed(new FloorType(doc) { name = "Generic 12\"", Thickness = 1 });
            doc.Seed(new MullionType(doc, 1.25 / 12, 1.25 / 12) { name = "2.5\" x 5\" rectangular" });
            foreach (var (family, name) in new[] { (ViewFamily.FloorPlan, "Floor Plan"), (ViewFamily.CeilingPlan, "Ceiling Plan"), (ViewFamily.ThreeDimensional, "3D View"),
                         (ViewFamily.Section, "Building Section"), (ViewFamily.Elevation, "Building Elevation"), (ViewFamily.Detail, "Detail View") })
                doc.Seed(new ViewFamilyType(doc) { name = name, ViewFamily = family });
            return doc;
        }

        /// <summary>A new family document; the template only names it.</summary>
        public Document NewFamilyDocument(string templateFileName)
        {
            var doc = new Document(this, Path.GetFileNameWithoutExtension(templateFileName), true);
            documents.Add(doc);
            return doc;
        }
    }
}

namespace Autodesk.Revit.Creation
{
    public partial class Document
    {
        readonly DB.Document document;
        internal Document(DB.Document document) { this.document = document; }

        public Room NewRoom(Level level, UV point)
        {
            var room = document.Add(new Room(document) { LevelId = level.Id });
            room.Location = new LocationPoint(room, new XYZ(point.U, point.V, level.Elevation));
            room.get_Parameter(BuiltInParameter.ROOM_NUMBER).value = (document.All.OfType<Room>().Count()).ToString();
            return room;
        }

        public RoomTag NewRoomTag(LinkElementId roomId, UV point, ElementId viewId)
        {
            // Only HostElementId is looked up here, so a room from a linked model is not found and
            // an ArgumentException follows, while Revit's NewRoomTag also tags rooms of linked
            // models through the LinkElementId.
            var room = document.GetElement(roomId.HostElementId) as Room ?? throw new Exceptions.ArgumentException("roomId is not a room.");
            var tag = document.Add(new RoomTag(document) { parentId = room.Id, OwnerViewId = viewId });
            tag.Location = new LocationPoint(tag, new XYZ(point.U, point.V, room.Level?.Elevation ?? 0));
            return tag;
        }

        public Area NewArea(ViewPlan areaView, UV point) => Place(new Area(document) { LevelId = areaView.LevelId }, point, areaView.GenLevel);
        public DB.Mechanical.Space NewSpace(Level level, UV point) => Place(new DB.Mechanical.Space(document) { LevelId = level.Id }, point, level);
        public AreaTag NewAreaTag(ViewPlan areaView, Area area, UV point) => Place(new AreaTag(document) { parentId = area.Id, OwnerViewId = areaView.Id }, point, area.Level);
        public DB.Mechanical.SpaceTag NewSpaceTag(DB.Mechanical.Space space, UV point, View view) =>
            Place(new DB.Mechanical.SpaceTag(document) { parentId = space.Id, OwnerViewId = view.Id }, point, space.Level);

        T Place<T>(T element, UV point, Level level) where T : Element
        {
            document.Add(element);
            element.Location = new LocationPoint(element, new XYZ(point.U, point.V, level?.Elevation ?? 0));
            return element;
        }

        public ModelCurve NewModelCurve(Curve geometryCurve, SketchPlane sketchPlane)
        {
            var plane = sketchPlane.GetPlane();
            if (!geometryCurve.Tessellate().All(p => { plane.Project(p, out _, out var d); return d < 1e-6; }))
                throw new Exceptions.ArgumentException("The curve does not lie in the sketch plane.");
            // Only lines get a subclass here and every other curve becomes a plain ModelCurve,
            // while Revit returns ModelArc, ModelEllipse, ModelNurbSpline and other subclasses by
            // curve kind.
            var curve = document.Add(geometryCurve is Line ? new ModelLine(document) : new ModelCurve(document));
            curve.Location = new LocationCurve(curve, geometryCurve.Clone());
            curve.sketchPlaneId = sketchPlane.Id;
            return curve;
        }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public partial class ApplicationException : System.ApplicationException { public ApplicationException(string message) : base(message) { } }
    public partial class ArgumentException : ApplicationException { public ArgumentException(string message) : base(message) { } }
    public partial class ArgumentNullException : ArgumentException { public ArgumentNullException(string parameter) : base("The input argument \"" + parameter + "\" should not be null.") { } }
    public partial class ArgumentOutOfRangeException : ArgumentException { public ArgumentOutOfRangeException(string parameter) : base("The input argument \"" + parameter + "\" is out of range.") { } }
    public partial class ArgumentsInconsistentException : ArgumentException { public ArgumentsInconsistentException(string message) : base(message) { } }
    public partial class InvalidOperationException : ApplicationException { public InvalidOperationException(string message) : base(message) { } }
    public partial class ModificationOutsideTransactionException : InvalidOperationException { public ModificationOutsideTransactionException(string message) : base(message) { } }
    public partial class OperationCanceledException : ApplicationException { public OperationCanceledException(string message) : base(message) { } }
}
