/*
 * Tests ViewCreation's builders for room, scope-box, level, face and section views, plus
 * View.UpdateName, on a TestModel whose room spans 0..20 by 0..10 ft. P builds a point. Same
 * compares points within a tolerance and names both points on failure. Crop checks only the X and
 * Y of a view's crop box, taking Z from the expected point. Several builders are called both
 * inside a model.Run transaction and outside one, to show they work in either state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using RalveZo.Common.Enums.Revit;
using RalveZo.Revit.Extensions;
using RalveZo.Revit.Views;
using Xunit;

namespace RalveZo.Tests
{
    public class ViewTests
    {
        static XYZ P(double x, double y, double z = 0) => new XYZ(x, y, z);
        static void Same(XYZ expected, XYZ actual, double tolerance = 1e-6) => Assert.True(expected.IsAlmostEqualTo(actual, tolerance), $"{expected} != {actual}");
        static void Crop(View view, XYZ min, XYZ max) { Same(min, new XYZ(view.CropBox.Min.X, view.CropBox.Min.Y, min.Z)); Same(max, new XYZ(view.CropBox.Max.X, view.CropBox.Max.Y, max.Z)); }

        [Fact]
        public void CreateRoomPlan_crops_to_the_room_and_turns_to_its_longest_edge()
        {
            var model = new TestModel();
            var planType = model.ViewType(ViewFamily.FloorPlan);
            // Offset 1 grows the 20 by 10 room to a crop of -1..21 by -1..11.
            var plan = ViewCreation.CreateRoomPlan(model.Doc, model.Room.Id, planType, 1, true);
            Assert.True(plan.CropBoxActive);
            Crop(plan, P(-1, -1), P(21, 11));
            Same(XYZ.BasisX, plan.RightDirection);
            // The sheet sizes are the 22 and 12 ft crop extents divided by 96.
            Assert.Equal(22.0 / 96, plan.CalculateSheetWidth(), 9);
            Assert.Equal(12.0 / 96, plan.CalculateSheetHeight(), 9);

            // A 12 x 6 room turned 30 degrees: the plan turns with it, unless asked not to.
            double c = Math.Cos(Math.PI / 6), s = Math.Sin(Math.PI / 6);
            var tilted = model.Run(() =>
            {
                var room = model.Doc.Create.NewRoom(model.Level, new UV(40, 5));
                // Corners are (40,0), then 12 ft along (cos30, sin30), then 6 ft along the
                // perpendicular (-sin30, cos30), then back 12 ft.
                room.SetBoundary(new List<CurveLoop> { TestModel.Loop(new[] { P(40, 0), P(40 + 12 * c, 12 * s), P(40 + 12 * c - 6 * s, 12 * s + 6 * c), P(40 - 6 * s, 6 * c) }) });
                return room;
            });
            var turned = ViewCreation.CreateRoomPlan(model.Doc, tilted, planType, 1, true);
            // With rotation on, the right direction follows the 12 ft edge, and the crop width
            // along it is 12 + 2 × 1 = 14.
            Same(P(c, s), turned.RightDirection, 1e-4);
            Assert.Equal(14, turned.CropBox.Max.X - turned.CropBox.Min.X, 3);
            // Passing false keeps the default right direction, BasisX.
            Same(XYZ.BasisX, ViewCreation.CreateRoomPlan(model.Doc, tilted, planType, 1, false).RightDirection);
        }

        [Fact]
        public void CreateRoomPlan_of_a_room_without_boundary_keeps_the_plan_uncropped()
        {
            var model = new TestModel(roomBoundary: false);
            var plan = ViewCreation.CreateRoomPlan(model.Doc, model.Room, model.ViewType(ViewFamily.FloorPlan), 1, true);
            // The plan is still created and stored in the document; only its crop is left off.
            Assert.Same(plan, model.Doc.GetElement(plan.Id));
            Assert.False(plan.CropBoxActive);
        }

        [Fact]
        public void CreateRoomPlanAsCallout_calls_out_the_room_from_its_plan()
        {
            var model = new TestModel();
            var callout = (ViewPlan)ViewCreation.CreateRoomPlanAsCallout(model.Doc, model.Room, model.Plan, model.ViewType(ViewFamily.FloorPlan), 0);
            Assert.Equal("Callout of Level 1", callout.Name);
            Assert.Same(model.Level, callout.GenLevel);
            // Even with offset 0, the callout's crop reaches one foot past the room on every side.
            Crop(callout, P(-1, -1), P(21, 11));
        }

        [Fact]
        public void Room_and_element_3D_views_box_their_element()
        {
            var model = new TestModel();
            var type = model.TypeOf<ViewFamilyType>(t => t.ViewFamily == ViewFamily.ThreeDimensional);
            // The room box uses offset 1, which makes 9 in Z one foot above the room's 8 ft top.
            // The wall box uses offset 0.5 around the south wall, which runs 0..20 along y = 0, is
            // 2/3 ft wide (half-width 1/3) and is 10 ft high.
            var (room, wall) = model.Run(() => (ViewCreation.CreateRoom3DView(model.Room, type.Id, 1), ViewCreation.CreateElement3DView(model.Doc, model.Walls[0], type.UniqueId, 0.5)));
            Assert.True(room.IsSectionBoxActive);
            Same(P(-1, -1, -1), room.GetSectionBox().Min);
            Same(P(21, 11, 9), room.GetSectionBox().Max);
            Same(P(-0.5, -0.5 - 1.0 / 3, -0.5), wall.GetSectionBox().Min);
            Same(P(20.5, 0.5 + 1.0 / 3, 10.5), wall.GetSectionBox().Max);
        }

        /// <summary>
        /// The expected crop top for each choice is 8 for the room height, 11 for the underside of
        /// the floor above and 10 for the wall top. The bottom is 0 in crop coordinates for every
        /// choice.
        /// </summary>
        [Theory]
        [InlineData(RoomElevationHeight.RoomHeight, 8)]
        [InlineData(RoomElevationHeight.BottomOfFloorOrRoof, 11)]
        [InlineData(RoomElevationHeight.TopOfWall, 10)]
        public void CreateRoomElevationsCardinal_crops_the_four_elevations_to_the_chosen_height(RoomElevationHeight height, double top)
        {
            var model = new TestModel();
            var ids = ViewCreation.CreateRoomElevationsCardinal(model.Plan, model.Room, 0, height, model.ViewType(ViewFamily.Elevation), out var views).ToList();
            Assert.Equal(views.Select(v => v.Id), ids);
            // Names read level, "Room" and direction, in North, West, South, East order. The first
            // view looks along -Y and is centred on the room middle, (10, 5).
            Assert.Equal(new[] { "North", "West", "South", "East" }.Select(d => "1 - Room - " + d), views.Select(v => v.Name));
            Same(-XYZ.BasisY, views[0].ViewDirection);
            Same(P(10, 5), views[0].CropBox.Transform.Origin);
            Assert.All(views, v => { Assert.Equal(0, v.CropBox.Min.Y, 9); Assert.Equal(top, v.CropBox.Max.Y, 9); });
        }

        [Fact]
        public void CreateRoomElevationsCardinal_turns_a_half_turned_room_and_makes_nothing_inside_an_open_transaction()
        {
            var model = new TestModel();
            var type = model.ViewType(ViewFamily.Elevation);
            // Inside an open transaction the call returns no ids.
            Assert.Empty(model.Run(() => ViewCreation.CreateRoomElevationsCardinal(model.Plan, model.Room, 0, RoomElevationHeight.RoomHeight, type, out var none)));

            // A rotation of pi turns the first view's direction from -Y to +Y.
            ViewCreation.CreateRoomElevationsCardinal(model.Plan, model.Room, Math.PI, RoomElevationHeight.RoomHeight, type, out var views);
            Same(XYZ.BasisY, views[0].ViewDirection);
        }

        [Fact]
        public void Scope_box_views_plan_duplicate_elevations_and_sections()
        {
            var model = new TestModel();
            var doc = model.Doc;
            // The box spans -5..25 by -5..15 by 0..10, so it is 30 × 20 × 10.
            var box = model.Run(() => ScopeBox.Create(doc, "Box A", P(-5, -5), P(25, 15, 10)));
            var planType = model.TypeOf<ViewFamilyType>(t => t.ViewFamily == ViewFamily.FloorPlan);

            var plan = ViewCreation.CreatePlanByScopeBox(doc, box.Id, model.Level.Id, planType.Id);
            Crop(plan, P(-5, -5), P(25, 15));
            // The UniqueId overload gives the same crop as the ElementId one.
            Crop(ViewCreation.CreatePlanByScopeBox(doc, box.UniqueId, model.Level.UniqueId, planType.UniqueId), P(-5, -5), P(25, 15));

            var copy = model.Run(() => ViewCreation.DuplicateViewByScopeBox(doc, model.Plan, box, ViewDuplicateOption.Duplicate));
            // The copy's name is the source view's name, " - ", and the box's name.
            Assert.Equal("Level 1 - Box A", copy.Name);
            Crop(copy, P(-5, -5), P(25, 15));

            Assert.Equal(4, ViewCreation.MakeCurveLoopFromScopeBoxInPlanView(plan, box).NumberOfCurves());
            Assert.Equal(30 * 20 * 10, ViewCreation.MakeCubeFromScopeBox(plan, box).Volume, 6);

            // One marker a foot outside each side of the box, in the order East, South, West, North.
            var elevations = model.Run(() => ViewCreation.CreateElevationsByScopeBox(plan, box, model.ViewType(ViewFamily.Elevation)));
            Assert.All(elevations, e => Assert.Equal(ViewType.Elevation, e.ViewType));
            // The box centre is (10, 5), and each origin keeps one coordinate of the centre. For
            // example, East is (25 + 1, 5) and South is (10, -5 - 1).
            var at = new[] { P(26, 5), P(10, -6), P(-6, 5), P(10, 16) };
            for (int i = 0; i < 4; i++) Same(at[i], elevations[i].CropBox.Transform.Origin);

            var sectionType = model.TypeOf<ViewFamilyType>(t => t.ViewFamily == ViewFamily.Section);
            var sections = ViewCreation.CreateSectionsByScopeBox(plan, box, sectionType.Id);
            // Two sections are made. The first looks along -Y with a crop half-width of 15 for the
            // 30 ft side. The second looks along +X with a half-width of 10 for the 20 ft side.
            // Both span -5..5 vertically.
            Assert.Equal(2, sections.Count);
            Same(-XYZ.BasisY, sections[0].ViewDirection);
            Same(XYZ.BasisX, sections[1].ViewDirection);
            Crop(sections[0], P(-15, -5), P(15, 5));
            Crop(sections[1], P(-10, -5), P(10, 5));
            Assert.Equal(2, ViewCreation.CreateSectionsByScopeBox(plan, box, sectionType.UniqueId).Count);
        }

        [Fact]
        public void Level_views_elevations_around_the_level_and_3D_views_up_to_the_level_above()
        {
            var model = new TestModel();
            var threeD = model.ViewType(ViewFamily.ThreeDimensional);
            // "Level 1 - East" is passed as taken, so the east view gets the _1 suffix. Each
            // origin lies 1/3 ft beyond a wall centre line, for example 20 + 1/3 on the east.
            var elevations = ViewCreation.CreateElevationsByLevel(model.Plan, model.ViewType(ViewFamily.Elevation), new List<string> { "Level 1 - East" }, 1);
            Assert.Equal(new[] { "Level 1 - East_1", "Level 1 - South", "Level 1 - West", "Level 1 - North" }, elevations.Select(e => e.Name));
            Same(P(20 + 1.0 / 3, 5), elevations[0].CropBox.Transform.Origin);
            Same(P(10, -1.0 / 3), elevations[1].CropBox.Transform.Origin);
            Same(P(-1.0 / 3, 5), elevations[2].CropBox.Transform.Origin);
            Same(P(10, 10 + 1.0 / 3), elevations[3].CropBox.Transform.Origin);
            // Inside the caller's transaction too.
            Assert.Equal(4, model.Run(() => ViewCreation.CreateElevationsByLevel(model.Plan, model.ViewType(ViewFamily.Elevation), elevations.Select(e => e.Name).ToList(), 1)).Count);
            // Apart from the model's own 3D view, the elevation calls created no View3D.
            Assert.DoesNotContain(new FilteredElementCollector(model.Doc).OfClass(typeof(View3D)), v => v.Id != model.View3D.Id);

            var level = ViewCreation.CreateLevel3DView(model.Level, threeD, 1);
            // In plan the box is -1/3 - 1 = -4/3 at the low end and 21 + 1/3 at the high end. In Z
            // it runs from -1 to 11.
            Same(P(-4.0 / 3, -4.0 / 3, -1), level.GetSectionBox().Min);
            Same(P(21 + 1.0 / 3, 11 + 1.0 / 3, 11), level.GetSectionBox().Max);
            // For the upper level the box top is 21.
            Assert.Equal(21, ViewCreation.CreateLevel3DView(model.LevelAbove, threeD, 1).GetSectionBox().Max.Z, 9);
        }

        [Fact]
        public void Elevation_marker_at_a_face_and_a_section_look_where_they_are_turned()
        {
            var model = new TestModel();
            // The south wall's solid face whose normal is -Y, the side away from the room.
            var outside = (PlanarFace)RalveZo.Revit.Elements.WallUtil.GetWallSolid(model.Walls[0]).Faces.Cast<Face>().Single(f => ((PlanarFace)f).FaceNormal.IsAlmostEqualTo(-XYZ.BasisY));
            var (ahead, turned, section) = model.Run(() =>
            (
                ViewCreation.CreateElevationMarkerAtFace(outside, model.Plan, model.ViewType(ViewFamily.Elevation), 48, 0).CreateElevation(model.Doc, model.Plan.Id, 0),
                ViewCreation.CreateElevationMarkerAtFace(outside, model.Plan, model.ViewType(ViewFamily.Elevation), 48, Math.PI).CreateElevation(model.Doc, model.Plan.Id, 0),
                ViewCreation.CreateSection(model.Doc, model.ViewType(ViewFamily.Section), P(10, -3, 5), XYZ.BasisY, 24, 12, 15)
            ));
            // At scale 48 and angle 0 the marker origin is (10, -4/3), and angle pi reverses the
            // view direction.
            Same(P(10, -4.0 / 3), ahead.CropBox.Transform.Origin);
            Assert.Equal(48, ahead.Scale);
            Same(-XYZ.BasisY, ahead.ViewDirection);
            Same(XYZ.BasisY, turned.ViewDirection);
            Same(XYZ.BasisY, section.ViewDirection);
            // Width 24, height 12 and depth 15 give a crop of ±12 by ±6, running 0..15 in Z.
            Same(P(12, 6, 15), section.CropBox.Max);
            Same(P(-12, -6, 0), section.CropBox.Min);
        }

        [Fact]
        public void UpdateName_increments_a_taken_name_until_it_is_free_or_up_the_given_list()
        {
            var model = new TestModel();
            var planType = model.ViewType(ViewFamily.FloorPlan);
            var (first, second, third) = model.Run(() => (ViewPlan.Create(model.Doc, planType, model.Level.Id), ViewPlan.Create(model.Doc, planType, model.Level.Id), ViewPlan.Create(model.Doc, planType, model.Level.Id)));

            model.Run(() =>
            {
                // first takes V1, so second becomes V1_1 and third V1_2. With V2 and V2_1 listed
                // as taken, third becomes V2_2, and this overload returns the name it chose.
                Assert.True(first.UpdateName("V1"));
                Assert.True(second.UpdateName("V1"));
                Assert.Equal("V1_1", second.Name);
                Assert.True(third.UpdateName("V1"));
                Assert.Equal("V1_2", third.Name);
                Assert.Equal("V2_2", third.UpdateName("V2", new List<string> { "V2", "V2_1" }));
            });
            Assert.Equal("V2_2", third.Name);
        }
    }
}
