/*
 * Checks how the ElementCollector queries, the NewCollector and OfClass extensions, CategoryUtil
 * and link-aware references find elements in a fresh TestModel. Each test makes its changes inside
 * m.Run, which returns what the change built. Assert.Equal on sequences also checks order, so the
 * expected arrays fix the order in which elements come back.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Extensions;
using Xunit;

namespace RalveZo.Tests
{
    public class CollectorTests
    {
        [Fact]
        public void ElementCollector_finds_grids_and_levels_a_view_shows_and_all_views_and_sheets()
        {
            var m = new TestModel();
            var (near, far) = m.Run(() =>
            {
                // With the crop box on, the plan counts only what lies inside its crop: the grid
                // at x = 5 is found and the one at x = 100 is not. The 3D view returns both.
                m.Plan.CropBoxActive = true;
                // A sheet, so the view query below must leave it out even though a sheet is a
                // View, and the sheet query must find exactly this one.
                ViewSheet.Create(m.Doc, ElementId.InvalidElementId);
                return (Grid.Create(m.Doc, Line.CreateBound(new XYZ(5, -5, 0), new XYZ(5, 15, 0))), Grid.Create(m.Doc, Line.CreateBound(new XYZ(100, -5, 0), new XYZ(100, 15, 0))));
            });

            Assert.Equal(new[] { near.Id }, ElementCollector.CollectGridsInView(m.Plan).Select(g => g.Id));
            Assert.Equal(new[] { near.Id, far.Id }, ElementCollector.CollectGridsInView(m.View3D).Select(g => g.Id));
            // The plan shows no levels, while the 3D view gives both, lower level first.
            Assert.Empty(ElementCollector.CollectLevelsInView(m.Plan));
            Assert.Equal(new[] { m.Level.Id, m.LevelAbove.Id }, ElementCollector.CollectLevelsInView(m.View3D).Select(l => l.Id));
            Assert.Equal(new[] { m.Plan.Id, m.View3D.Id }, ElementCollector.CollectAllViewsInDocument(m.Doc).Select(v => v.Id));
            Assert.Single(ElementCollector.CollectAllSheetsInDocument(m.Doc));
        }

        [Fact]
        public void ElementCollector_lists_elements_not_tagged_in_a_view_or_in_its_primary_view()
        {
            var m = new TestModel();
            var (other, dependent) = m.Run(() =>
            {
                var room = m.Doc.Create.NewRoom(m.Level, new UV(30, 5));
                // Only the model's first room is tagged in the plan itself.
                m.Doc.Create.NewRoomTag(new LinkElementId(m.Room.Id), new UV(10, 5), m.Plan.Id);
                // The second room's tag sits in the 3D view, so that room still counts as untagged
                // in the plan.
                m.Doc.Create.NewRoomTag(new LinkElementId(room.Id), new UV(30, 5), m.View3D.Id);
                IndependentTag.Create(m.Doc, m.Plan.Id, new Reference(m.Walls[0]), false, TagMode.TM_ADDBY_CATEGORY, TagOrientation.Horizontal, XYZ.Zero);
                // The dependent view is made after the plan's tags exist. The second assertion
                // expects the first room to count as tagged there through its primary view, the
                // plan.
                return (room, (View)m.Doc.GetElement(m.Plan.Duplicate(ViewDuplicateOption.AsDependent)));
            });
            var rooms = new List<Element> { m.Room, other };

            Assert.Equal(new[] { other }, ElementCollector.CollectElementsNotTaggedInView(m.Plan, BuiltInCategory.OST_RoomTags, rooms));
            Assert.Equal(new[] { other }, ElementCollector.CollectElementsNotTaggedInView(dependent, BuiltInCategory.OST_RoomTags, rooms));
            // Only the first wall has a tag, so every wall after it comes back, in the given
            // order.
            Assert.Equal(m.Walls.Skip(1), ElementCollector.CollectElementsNotTaggedInView(m.Plan, BuiltInCategory.OST_WallTags, m.Walls.ToList<Element>()));
        }

        [Fact]
        public void OfClass_takes_spatial_elements_and_tags_through_their_own_filters()
        {
            var m = new TestModel();
            m.Run(() =>
            {
                // Area, space and three tag kinds are each made once, on the plan and the model's
                // level.
                var area = m.Doc.Create.NewArea(m.Plan, new UV(5, 5));
                var space = m.Doc.Create.NewSpace(m.Level, new UV(5, 5));
                m.Doc.Create.NewRoomTag(new LinkElementId(m.Room.Id), new UV(10, 5), m.Plan.Id);
                m.Doc.Create.NewAreaTag(m.Plan, area, new UV(5, 5));
                m.Doc.Create.NewSpaceTag(space, new UV(5, 5), m.Plan);
            });

            // Room, Area, Space and their tags are classes Revit's collector cannot take directly
            // by OfClass. Here each must still come back exactly once, as must the plain Wall
            // class.
            Assert.Same(m.Room, Assert.Single(m.Doc.NewCollector().OfClass<Room>()));
            One<Area>(m.Doc); One<Space>(m.Doc); One<RoomTag>(m.Doc); One<AreaTag>(m.Doc); One<SpaceTag>(m.Doc);
            Assert.Equal(m.Walls, m.Doc.NewCollector().OfClass<Wall>());
        }

        /// <summary>
        /// Fails unless the collector finds exactly one element and that element is a T.
        /// </summary>
        static void One<T>(Document doc) => Assert.IsType<T>(Assert.Single(doc.NewCollector().OfClass<T>()));

        [Fact]
        public void NewCollector_collects_from_a_document_a_view_or_a_set_of_elements()
        {
            var m = new TestModel();
            var some = new List<Element> { m.Walls[1], m.Room };

            // The model holds four wall instances; WhereElementIsNotElementType keeps wall types
            // out of the count.
            Assert.Equal(4, m.Doc.NewCollector().OfCategory(BuiltInCategory.OST_Walls).WhereElementIsNotElementType().Count());
            Assert.Equal(m.Walls, m.Doc.NewCollector(m.Plan.Id).OfClass<Wall>());
            // Given the plan's UniqueId, nothing comes back, matching the first test, where the
            // plan shows no levels.
            Assert.Empty(m.Doc.NewCollector(m.Plan.UniqueId).OfClass<Level>());
            // A set of ids limits the search to those elements, so of wall 1 and the room only the
            // wall passes OfClass<Wall>.
            Assert.Equal(new[] { m.Walls[1] }, m.Doc.NewCollector(some.Select(e => e.Id).ToList()).OfClass<Wall>());
            Assert.Equal(new[] { m.Room }, m.Doc.NewCollector(some.Select(e => e.UniqueId).ToList()).OfClass<Room>());
            // The overload taking the plain integer of an id resolves to the same element.
            Assert.Same(m.Room, m.Doc.GetElement(m.Room.Id.IntegerValue));
        }

        [Fact]
        public void CategoryUtil_finds_the_category_of_a_built_in_number()
        {
            var m = new TestModel();
            var walls = CategoryUtil.GetCategoryFromBuiltInCategoryEnum(m.Doc, (int)BuiltInCategory.OST_Walls);

            Assert.Equal("Walls", walls.Name);
            Assert.Equal(m.Walls[0].Category.Id, walls.Id);
            // A number that is not a built-in category gives null rather than an exception.
            Assert.Null(CategoryUtil.GetCategoryFromBuiltInCategoryEnum(m.Doc, 12345));
        }

        [Fact]
        public void A_reference_resolves_in_the_host_or_in_the_loaded_link()
        {
            var host = new TestModel();
            var linked = new TestModel();
            // The link instance places the second model shifted 50 units along x in the host.
            var link = host.Run(() => RevitLinkInstance.Create(host.Doc, linked.Doc, Transform.CreateTranslation(new XYZ(50, 0, 0))));
            // A reference to a wall of the linked model, turned into one that points through the
            // link instance.
            var intoLink = new Reference(linked.Walls[2]).CreateLinkReference(link);

            // The reference gives the wall's id inside the linked model, and the link instance's
            // id through the out argument.
            Assert.Equal(linked.Walls[2].Id, intoLink.GetElementId(out var linkId));
            Assert.Equal(link.Id, linkId);
            // Resolving in the host reaches the linked wall and hands back the linked document.
            Assert.Same(linked.Walls[2], host.Doc.GetElement(intoLink, out var linkDoc));
            Assert.Same(linked.Doc, linkDoc);

            var own = new Reference(host.Walls[2]);
            Assert.Equal(host.Walls[2].Id, own.GetElementId(out linkId));
            // A reference to the host's own wall reports InvalidElementId for the link and a null
            // link document.
            Assert.Equal(ElementId.InvalidElementId, linkId);
            Assert.Same(host.Walls[2], host.Doc.GetElement(own, out linkDoc));
            Assert.Null(linkDoc);

            // With the link removed, the reference into it finds nothing.
            host.Run(() => host.Doc.Delete(link.Id));
            Assert.Null(host.Doc.GetElement(intoLink, out linkDoc));
        }
    }
}
