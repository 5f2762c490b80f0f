/*
 * Tests WallUtil and Wall extensions on the TestModel's walls. These run counter-clockwise round
 * the 20 by 10 room, starting with the south wall along y = 0, and are 10 ft high and 2/3 ft wide.
 * The tests cover geometry reads, which wall leads at a corner, extension to the floor or level
 * above, and curtain walls with grids, mullions and nested walls. CountingPreprocessor counts how
 * often a join change reaches failure preprocessing, so a repeated call can be told apart.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Exceptions;
using RalveZo.Revit.Geometry.Extensions;
using Xunit;
using static RalveZo.Revit.Elements.WallUtil;

namespace RalveZo.Tests
{
    public class WallTests
    {
        static XYZ P(double x, double y, double z = 0) => new XYZ(x, y, z);
        static void Same(XYZ expected, XYZ actual) => Assert.True(expected.IsAlmostEqualTo(actual, 1e-6), $"{expected} != {actual}");

        sealed class CountingPreprocessor : IFailuresPreprocessor
        {
            public int Calls;
            /// <summary>
            /// Counts each call and lets processing continue unchanged.
            /// </summary>
            public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor) { Calls++; return FailureProcessingResult.Continue; }
        }

        [Fact]
        public void WallUtil_locates_measures_and_faces_a_wall()
        {
            var model = new TestModel();
            var south = model.Walls[0];

            // Seen from its exterior side (the room's, as the walls run counter-clockwise), the left end is the east one.
            Same(P(20, 0), GetSpecifiedEndPointOfWall(south, WallEndPoint.Left));
            Same(P(0, 0), GetSpecifiedEndPointOfWall(south, WallEndPoint.Right));
            Same(P(10, 0), south.Midpoint());
            Assert.Equal(20, south.Length(), 9);
            Assert.Equal(10, south.Height(), 9);
            // Volume 20 × 2/3 × 10 confirms the 2/3 ft width.
            Assert.Equal(20 * 2.0 / 3 * 10, GetWallSolid(south).Volume, 6);
            Same(P(10, 0, 5), south.GetWallCentroid());
            GetTopAndBottomFacesOfWall(south, out var top, out var bottom);
            Same(P(10, 0, 10), top.FaceCenterXYZ());
            Same(P(10, 0, 0), bottom.FaceCenterXYZ());
            // The exterior face normal points +Y, toward the room.
            Same(XYZ.BasisY, south.FaceNormal(ShellLayerType.Exterior));
            Same(-XYZ.BasisY, south.FaceNormal(ShellLayerType.Interior));

            // Extending the start to x = -5 gives 25 ft, while a null curve returns false.
            Assert.True(model.Run(() => UpdateWallLocationCurve(south, Line.CreateBound(P(-5, 0), P(20, 0)))));
            Assert.Equal(25, south.Length(), 9);
            Assert.False(UpdateWallLocationCurve(south, null));
        }

        [Fact]
        public void WallUtil_reads_and_sets_which_wall_leads_at_a_corner()
        {
            var model = new TestModel();
            Wall south = model.Walls[0], east = model.Walls[1];

            // East starts where south ends; south, made first, leads there.
            Assert.Contains(south, east.GetElementsThatFormCorner(0));
            // The wall itself is not listed among the elements at its own corner.
            Assert.DoesNotContain(east, east.GetElementsThatFormCorner(0));
            Assert.Same(south, east.GetWallThatFormsCorner(0));
            // South's end 1 and east's end 0 are the same corner.
            Assert.True(south.IsPrimary(1));
            Assert.False(east.IsPrimary(0));

            var failures = new CountingPreprocessor();
            // The first call swaps the lead and runs the preprocessor once. The repeat finds east
            // already primary and does not reach it, so Calls stays 1.
            east.MakePrimaryAtCorner(0, failures);
            Assert.True(east.IsPrimary(0));
            Assert.False(south.IsPrimary(1));
            east.MakePrimaryAtCorner(0, failures);
            Assert.Equal(1, failures.Calls);

            // Handing the lead back reaches the preprocessor once more, and the repeat does not,
            // giving 2.
            east.MakeSecondaryAtCorner(0, failures);
            Assert.True(south.IsPrimary(1));
            east.MakeSecondaryAtCorner(0, failures);
            Assert.Equal(2, failures.Calls);

            // A join order that leaves out a joined wall is refused and rolled back.
            var wrong = new ElementArray();
            wrong.Append(east);
            UpdateWallJoin(model.Doc, (LocationCurve)east.Location, 0, wrong);
            Assert.True(south.IsPrimary(1));

            // Corner indices 2 and -1 throw RalveZoRevitException, and ToList forces the
            // enumeration so the throw happens inside the lambda.
            Assert.Throws<RalveZoRevitException>(() => east.GetElementsThatFormCorner(2).ToList());
            Assert.Throws<RalveZoRevitException>(() => east.GetWallThatFormsCorner(-1));
            Assert.Throws<RalveZoRevitException>(() => east.IsPrimary(2));
            Assert.Throws<RalveZoRevitException>(() => east.MakePrimaryAtCorner(-1));
            Assert.Throws<RalveZoRevitException>(() => east.MakeSecondaryAtCorner(2));
        }

        [Fact]
        public void WallUtil_finds_nothing_at_the_end_of_a_wall_joined_to_none()
        {
            var model = new TestModel();
            var free = model.Run(() => Wall.Create(model.Doc, Line.CreateBound(P(40, 0), P(50, 0)), model.Walls[0].GetTypeId(), model.Level.Id, 10, 0, false, false));

            // A wall joined to nothing yields an empty set, null and false, and both make calls
            // return without throwing.
            Assert.Empty(free.GetElementsThatFormCorner(0));
            Assert.Null(free.GetWallThatFormsCorner(0));
            Assert.False(free.IsPrimary(0));
            free.MakePrimaryAtCorner(0);
            free.MakeSecondaryAtCorner(0);
            // With no joined wall across end 1, no face is found and the distance is 0.
            Assert.Null(GetParallelOutsideFaceOfJoinedWalls(free, 1, out var none));
            Assert.Equal(0, none);
        }

        [Fact]
        public void WallUtil_finds_the_outside_face_of_the_wall_joined_across_its_end()
        {
            var model = new TestModel();
            var face = GetParallelOutsideFaceOfJoinedWalls(model.Walls[1], 0, out var distance);

            // The east wall's south end face lies on the south wall's centre line, half its width inside its outer face.
            Same(P(10, -1.0 / 3, 5), face.FaceCenterXYZ());
            // 1/3 is half the 2/3 ft wall width.
            Assert.Equal(1.0 / 3, distance, 9);
        }

        [Fact]
        public void ExtendWallToFloorOrRoofAbove_sets_the_top_to_the_floor_above_as_a_constraint_or_a_height()
        {
            var model = new TestModel();
            Wall south = model.Walls[0], west = model.Walls[3];

            // The floor on Level 2 (at 12) is 1 ft thick, so its underside is at 11.
            ExtendWallToFloorOrRoofAbove(model.Doc, model.View3D, south, true);
            Assert.Equal(model.LevelAbove.Id, south.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE).AsElementId());
            // With the constraint on, the top binds to Level 2 at offset -1, so the height is 12 -
            // 1 = 11.
            Assert.Equal(-1, south.get_Parameter(BuiltInParameter.WALL_TOP_OFFSET).AsDouble(), 9);
            Assert.Equal(11, south.Height(), 9);

            ExtendWallToFloorOrRoofAbove(model.Doc, model.View3D, west, false);
            // With the constraint off, the top is left unbound and the same 11 ft becomes a plain
            // height.
            Assert.Equal(ElementId.InvalidElementId, west.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE).AsElementId());
            Assert.Equal(11, west.Height(), 9);
        }

        [Fact]
        public void ExtendWallToFloorOrRoofAbove_takes_the_level_above_when_no_floor_or_roof_is_there()
        {
            var model = new TestModel(withFloorAbove: false);
            var south = model.Walls[0];

            ExtendWallToFloorOrRoofAbove(model.Doc, model.View3D, south, true);
            Assert.Equal(model.LevelAbove.Id, south.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE).AsElementId());
            // With nothing above, the top binds to Level 2 with no offset, giving the full 12 ft.
            Assert.Equal(12, south.Height(), 9);
        }

        [Fact]
        public void WallUtil_reads_curtain_walls_with_their_grids_mullions_and_nested_walls()
        {
            var model = new TestModel();
            var doc = model.Doc;
            var curtainType = GetCurtainWallTypes(doc).Single();
            var mullionType = model.TypeOf<MullionType>();
            // 2.5 inches, expressed in feet.
            Assert.Equal(2.5 / 12, mullionType.CalcMullionWidth(), 9);

            Wall curtain = null, flipped = null, nested = null;
            model.Run(() =>
            {
                curtain = Wall.Create(doc, Line.CreateBound(P(0, -5), P(12, -5)), curtainType.Id, model.Level.Id, 10, 0, false, false);
                // flipped is created with flip set to true, yet below both walls report the same
                // orientation, -Y.
                flipped = Wall.Create(doc, Line.CreateBound(P(0, -9), P(12, -9)), curtainType.Id, model.Level.Id, 10, 0, true, false);
                // The U line runs across at z = 4. The V line stands at x = 6 and gets a mullion
                // on its first segment.
                curtain.CurtainGrid.AddGridLine(true, P(3, -5, 4), false);
                var v = curtain.CurtainGrid.AddGridLine(false, P(6, -5, 1), false);
                v.AddMullions(v.AllSegmentCurves.Cast<Curve>().First(), mullionType, false);
                // The panel above the U line, right of the V line, becomes a curtain wall with a grid line and mullion of its own.
                var upperRight = curtain.CurtainGrid.GetPanelIds().Select(doc.GetElement).Cast<Panel>()
                    .Single(p => p.get_BoundingBox(null).Min.IsAlmostEqualTo(P(6, -5, 4)));
                // ChangeTypeId returns the id of the curtain wall that replaces the panel.
                nested = (Wall)doc.GetElement(upperRight.ChangeTypeId(curtainType.Id));
                var nestedLine = nested.CurtainGrid.AddGridLine(false, P(9, -5, 6), true);
                nestedLine.AddMullions(nestedLine.AllSegmentCurves.Cast<Curve>().Single(), mullionType, true);
            });

            Assert.True(curtain.IsCurtainWall());
            Assert.False(model.Walls[0].IsCurtainWall());
            Same(-XYZ.BasisY, GetCurtainWallOrientation(curtain));
            Same(-XYZ.BasisY, GetCurtainWallOrientation(flipped));
            Same(P(0, -5), GetSpecifiedEndPointOfWall(curtain, WallEndPoint.Left));
            // The nested wall's host is the outer wall, and the outer wall is its own host.
            Assert.Same(curtain, GetHostCurtainWall(doc, nested));
            Assert.Same(curtain, GetHostCurtainWall(doc, curtain));

            // The counts include the nested wall's elements: one U line, two V lines and three
            // mullions.
            Assert.Single(GetNestedCurtainWallElements(doc, curtain, NnestedCurtainWallElementType.UGridlines));
            var vLines = GetNestedCurtainWallElements(doc, curtain, NnestedCurtainWallElementType.VGridlines);
            Assert.Equal(2, vLines.Count);
            Assert.Equal(3, GetNestedCurtainWallElements(doc, curtain, NnestedCurtainWallElementType.Mullions).Count);

            // The outer V line is cut by the U line at 4; the nested one runs up its 6 ft wall.
            var segments = GetGridLineSegments(doc, vLines).ToList();
            // The outer V line splits at the U line into 4 and 6 ft pieces of the 10 ft wall. The
            // nested line gives one 6 ft segment starting at its wall's bottom, (9, -5, 4).
            Assert.Equal(new[] { 4.0, 6.0, 6.0 }, segments.Select(c => Math.Round(c.Length, 9)));
            Same(P(9, -5, 4), segments[2].GetEndPoint(0));
        }
    }
}
