using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace RalveZo.Tests
{
    /// <summary>A small model as a test plays Revit's part: Level 1 at 0 and Level 2 at 12, four 8" walls 10 ft high round the 20 x 10 rectangle
    /// Corners, drawn counter-clockwise (south, east, north, west; so their exterior side, left of their direction, faces the room), a room on their centre lines, a 1 ft floor on Level 2 over them, a plan and a 3D view.</summary>
    public class TestModel
    {
        public Document Doc { get; } = new Application().NewProjectDocument(UnitSystem.Imperial);
        public Level Level { get; private set; }
        public Level LevelAbove { get; private set; }
        public Wall[] Walls { get; private set; }
        public Room Room { get; private set; }
        public Floor FloorAbove { get; private set; }
        public ViewPlan Plan { get; private set; }
        public View3D View3D { get; private set; }
        public static readonly XYZ[] Corners = { new XYZ(0, 0, 0), new XYZ(20, 0, 0), new XYZ(20, 10, 0), new XYZ(0, 10, 0) };

        public TestModel(bool withFloorAbove = true, bool roomBoundary = true)
        {
            Run(() =>
            {
                Level = Level.Create(Doc, 0);
                LevelAbove = Level.Create(Doc, 12);
                var wallType = TypeOf<WallType>(t => t.Kind == WallKind.Basic);
                Walls = Corners.Select((p, i) => Wall.Create(Doc, Line.CreateBound(p, Corners[(i + 1) % 4]), wallType.Id, Level.Id, 10, 0, false, false)).ToArray();
                Room = Doc.Create.NewRoom(Level, new UV(10, 5));
                if (roomBoundary) Room.SetBoundary(new List<CurveLoop> { Loop(Corners) });
                if (withFloorAbove)
                    FloorAbove = Floor.Create(Doc, new List<CurveLoop> { Loop(Corners) }, TypeOf<FloorType>().Id, LevelAbove.Id);
                Plan = ViewPlan.Create(Doc, ViewType(ViewFamily.FloorPlan), Level.Id);
                View3D = View3D.CreateIsometric(Doc, ViewType(ViewFamily.ThreeDimensional));
            });
        }

        public static CurveLoop Loop(IList<XYZ> points) =>
            CurveLoop.Create(points.Select((p, i) => (Curve)Line.CreateBound(p, points[(i + 1) % points.Count])).ToList());

        public T TypeOf<T>(Func<T, bool> match = null) where T : ElementType =>
            new FilteredElementCollector(Doc).OfClass(typeof(T)).Cast<T>().First(t => match == null || match(t));

        public ElementId ViewType(ViewFamily family) => TypeOf<ViewFamilyType>(t => t.ViewFamily == family).Id;

        /// <summary>Runs the change inside a committed transaction.</summary>
        public void Run(Action change)
        {
            using (var t = new Transaction(Doc, "Test"))
            {
                t.Start();
                change();
                t.Commit();
            }
        }

        public T Run<T>(Func<T> change)
        {
            T result = default;
            Run(() => { result = change(); });
            return result;
        }
    }
}
