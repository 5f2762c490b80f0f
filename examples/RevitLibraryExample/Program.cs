// The library's example: plays Revit's part on the Revit stand-in (a level, walls, a room, a floor above, a view) and prints what one job of each group returns.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using RalveZo.Revit.CommandQueue;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Extensions;
using RalveZo.Revit.Geometry;
using RalveZo.Revit.Parameters;
using RalveZo.Revit.Parameters.Shared;
using RalveZo.Revit.UI;
using RalveZo.Revit.Views;

static class Program
{
    static Document doc;

    static void Main()
    {
        // Revit's part: an application with a project open in its UI.
        var app = new Application();
        doc = app.NewProjectDocument(UnitSystem.Imperial);
        var uiDoc = new UIApplication(app).Activate(doc);
        XYZ[] corners = { new XYZ(0, 0, 0), new XYZ(30, 0, 0), new XYZ(30, 20, 0), new XYZ(0, 20, 0) };
        Level level = null, above = null;
        Wall[] walls = null;
        Room room = null;
        Floor floor = null;
        ViewPlan plan = null;
        Run(() =>
        {
            level = Level.Create(doc, 0);
            above = Level.Create(doc, 10);
            var wallType = Types<WallType>().First(t => t.Kind == WallKind.Basic);
            walls = corners.Select((p, i) => Wall.Create(doc, Line.CreateBound(p, corners[(i + 1) % 4]), wallType.Id, level.Id, 8, 0, false, false)).ToArray();
            room = doc.Create.NewRoom(level, new UV(15, 10));
            room.SetBoundary(new List<CurveLoop> { Loop(corners) });
            floor = Floor.Create(doc, new List<CurveLoop> { Loop(corners) }, Types<FloorType>().First().Id, above.Id);
            plan = ViewPlan.Create(doc, ViewType(ViewFamily.FloorPlan), level.Id);
            View3D.CreateIsometric(doc, ViewType(ViewFamily.ThreeDimensional));
        });
        uiDoc.ActiveView = plan;
        var south = walls[0];

        Console.WriteLine("R1 views: " + string.Join(", ", ElementCollector.CollectAllViewsInDocument(doc).Select(v => v.Name)) +
                          $"; walls shown in '{plan.Name}': {doc.NewCollector(plan.Id).OfClass<Wall>().Count()}; rooms: {doc.NewCollector().OfClass<Room>().Count()}");

        Console.WriteLine($"R2 south wall length {south.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH).ParameterToString()}, " +
                          $"room area {room.get_Parameter(BuiltInParameter.ROOM_AREA).GetValue()}, wall top constraint '{south.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE).ParameterToString()}'");

        var standard = ParameterUtil.DownloadRalveZoStandardAppSharedParameterFile();
        var added = new SharedParameterDb(doc).CheckElementForSharedParameter(standard, room, RalveZoParameterIds.ProcessedGuid);
        Console.WriteLine($"R3 {new SharedParameterFileParser(standard).ReadSharedParametersFromFile().Count} definitions in the standard file; " +
                          $"room has 'Processed' after the check: {added} (storage {room.get_Parameter(new Guid(RalveZoParameterIds.ProcessedGuid)).StorageType})");

        Console.WriteLine($"R4 south wall ends: left {F(WallUtil.GetSpecifiedEndPointOfWall(south, WallUtil.WallEndPoint.Left))}, " +
                          $"right {F(WallUtil.GetSpecifiedEndPointOfWall(south, WallUtil.WallEndPoint.Right))}, midpoint {F(south.Midpoint())}; " +
                          $"its start joins wall {south.GetWallThatFormsCorner(0)?.Id} (west is {walls[3].Id}); height {south.Height()}");

        var diagonal = Line.CreateBound(corners[0], corners[2]);
        Console.WriteLine($"R5 room diagonal direction {F(corners[0].FindDirection(corners[2]))}, length {corners[0].FindDistance(corners[2]):0.###}; " +
                          $"extended by 5 it ends at {F(diagonal.ExtendLine(5).GetEndPoint(1))}; (15, 10) on it: {LineUtil.IsPointOnLine(new XYZ(15, 10, 0), diagonal)}");

        var roomPlan = ViewCreation.CreateRoomPlan(doc, room, ViewType(ViewFamily.FloorPlan), 1, false);
        var crop = roomPlan.CropBox;
        Console.WriteLine($"R6 room plan '{roomPlan.Name}' cropped from {F(crop.Transform.OfPoint(crop.Min))} to {F(crop.Transform.OfPoint(crop.Max))}, crop active: {roomPlan.CropBoxActive}");

        room.UpdateName("Studio");
        WorkplaneUtil.SetActiveWorkPlane(doc, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, 4)));
        Console.WriteLine($"R7 room {room.Number} is now '{room.Name}'; work plane of '{doc.ActiveView.Name}' at z = {plan.SketchPlane.GetPlane().Origin.Z}");

        var sketches = floor.GetSketchElementsFromElement();
        Console.WriteLine($"R8 floor {floor.Id} has sketch(es) {string.Join(", ", sketches.Select(s => s.Id))} (its SketchId {floor.SketchId}); " +
                          $"south wall custom profile: {south.HasCustomProfile()}; as the add-in's id: {south.Id.ToEvolveElementId().Id}; its length is stored as {south.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH).StorageType.ToEvolveParameterStorageType()}");

        // Revit's main thread runs raised external events; the add-in hands the queue its event there.
        using (var stop = new CancellationTokenSource())
        using (var ready = new ManualResetEventSlim())
        {
            var main = new Thread(() =>
            {
                RevitExecutionQueue.SetExternalEvent(ExternalEvent.Create(new RevitExecutionQueue()));
                ready.Set();
                ExternalEvent.RunMainLoop(new UIApplication(app), stop.Token);
            });
            main.Start();
            ready.Wait();
            var ranOnMain = false;
            RevitExecutionQueue.EnqueueWait(() =>
            {
                ranOnMain = Thread.CurrentThread == main;
                room.UpdateNumber("101");
                UIUtil.ShowRevitDialogMessage("RalveZo", $"Room {room.Number} '{room.Name}' has an area of {room.Area}.");
            });
            stop.Cancel();
            main.Join();
            var shown = TaskDialog.Shown.Last();
            Console.WriteLine($"R9 queued from a worker, ran on Revit's main thread: {ranOnMain}; dialog '{shown.Title}': {shown.MainInstruction}");
        }
    }

    static void Run(Action change)
    {
        using (var t = new Transaction(doc, "Example"))
        {
            t.Start();
            change();
            t.Commit();
        }
    }

    static IEnumerable<T> Types<T>() => new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>();
    static ElementId ViewType(ViewFamily family) => Types<ViewFamilyType>().First(t => t.ViewFamily == family).Id;
    static CurveLoop Loop(IList<XYZ> p) => CurveLoop.Create(p.Select((q, i) => (Curve)Line.CreateBound(q, p[(i + 1) % p.Count])).ToList());
    static string F(XYZ p) => $"({p.X:0.###}, {p.Y:0.###}, {p.Z:0.###})";
}
