/*
 * Tests room renaming, work-plane setting and pick filters, each against a fresh TestModel, so no
 * state passes between tests. The work-plane test runs every setter twice. The first run is inside
 * an outer transaction that it rolls back, and the second has no transaction open. It checks that
 * the plane changes in both cases and that the rollback restores the earlier plane. The selection
 * test queues host picks and checks which of them a filter lets PickObject return.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using RalveZo.Revit.Extensions;
using RalveZo.Revit.SelectionFilters;
using RalveZo.Revit.UI;
using Xunit;

namespace RalveZo.Tests
{
    public class RoomAndSelectionTests
    {
        [Fact]
        public void Room_name_and_number_change_in_their_own_transaction()
        {
            var m = new TestModel();

            Assert.True(m.Room.UpdateName("Office"));
            Assert.True(m.Room.UpdateNumber("101"));
            Assert.Equal("Office", m.Room.get_Parameter(BuiltInParameter.ROOM_NAME).AsString());
            Assert.Equal("101", m.Room.get_Parameter(BuiltInParameter.ROOM_NUMBER).AsString());
            // Both updates succeed with no transaction open, and IsModifiable being false
            // afterwards shows that none was left running.
            Assert.False(m.Doc.IsModifiable);
        }

        [Fact]
        public void SetActiveWorkPlane_sets_the_active_views_plane_in_the_callers_or_its_own_transaction()
        {
            var m = new TestModel();
            // The document is activated and its active view set to the plan first, because the
            // checks read the result from m.Plan.SketchPlane.
            new UIApplication(m.Doc.Application).Activate(m.Doc).ActiveView = m.Plan;
            var face = HostObjectUtils.GetSideFaces(m.Walls[0], ShellLayerType.Exterior)[0];
            var planar = (PlanarFace)m.Walls[0].GetGeometryObjectFromReference(face);
            XYZ faceNormal = planar.FaceNormal, faceOrigin = planar.Origin;
            var above = m.Run(() => SketchPlane.Create(m.Doc, m.LevelAbove.Id));
            // Each entry pairs one overload (face reference, existing sketch plane, bare plane)
            // with a check of the plan's resulting sketch plane. The face check compares normals
            // and requires the new origin to lie in the face's plane within 1e-9, measured along
            // the normal, since the origins themselves may differ.
            var calls = new (Action Set, Func<SketchPlane, bool> IsSet)[]
            {
                (() => WorkplaneUtil.SetActiveWorkPlane(m.Doc, face), sp => sp.GetPlane().Normal.IsAlmostEqualTo(faceNormal) && Math.Abs((sp.GetPlane().Origin - faceOrigin).DotProduct(faceNormal)) < 1e-9),
                (() => WorkplaneUtil.SetActiveWorkPlane(m.Doc, above), sp => sp.Id == above.Id),
                (() => WorkplaneUtil.SetActiveWorkPlane(m.Doc, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, 3))), sp => sp.GetPlane().Origin.Z == 3),
            };

            foreach (var (set, isSet) in calls)
            {
                // Kept for the rollback check; it is null-conditional because the plan may have no
                // sketch plane yet.
                var before = m.Plan.SketchPlane?.Id;
                using (var outer = new Transaction(m.Doc, "Outer"))
                {
                    outer.Start();
                    set();
                    // Still modifiable after the call, so the setter worked inside the caller's
                    // open transaction.
                    Assert.True(m.Doc.IsModifiable);
                    Assert.True(isSet(m.Plan.SketchPlane));
                    outer.RollBack();
                }
                // The rollback undoes the change only if the setter made it inside the outer
                // transaction.
                Assert.Equal(before, m.Plan.SketchPlane?.Id);

                set();
                Assert.False(m.Doc.IsModifiable);
                Assert.True(isSet(m.Plan.SketchPlane));
            }
        }

        [Fact]
        public void Selection_filters_let_through_only_faces_or_viewports()
        {
            var m = new TestModel();
            var selection = new UIApplication(m.Doc.Application).Activate(m.Doc).Selection;
            var viewport = m.Run(() => Viewport.Create(m.Doc, ViewSheet.Create(m.Doc, ElementId.InvalidElementId).Id, m.Plan.Id, XYZ.Zero));
            var face = HostObjectUtils.GetSideFaces(m.Walls[0], ShellLayerType.Exterior)[0];

            // The wall reference is queued first and is not a face. PickObject moves on to the
            // next queued pick, and Assert.Same shows that the very same face reference comes
            // back.
            selection.HostPicks.Enqueue(new Reference(m.Walls[0]));
            selection.HostPicks.Enqueue(face);
            Assert.Same(face, selection.PickObject(ObjectType.Face, new FaceSelectionFilter(), "Pick a face"));

            selection.HostPicks.Enqueue(new Reference(m.Walls[0]));
            selection.HostPicks.Enqueue(new Reference(viewport));
            Assert.Equal(viewport.Id, selection.PickObject(ObjectType.Element, new ViewportSelectionFilter(), "Pick a viewport").ElementId);

            selection.HostPicks.Enqueue(new Reference(viewport));
            // Only a viewport is queued while a point on an element is asked for, and the test
            // expects the pick to end in OperationCanceledException.
            Assert.Throws<Autodesk.Revit.Exceptions.OperationCanceledException>(() => selection.PickObject(ObjectType.PointOnElement, new ViewportSelectionFilter(), "Pick a point"));
        }
    }
}
