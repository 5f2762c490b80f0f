/*
 * HostStatics defines an xUnit collection, so test classes that touch process-wide host state run
 * one at a time. It also provides helpers that search the recorded TaskDialog output and set up a
 * fresh shared parameter file. ParameterTests binds shared parameters to walls as type or instance
 * parameters. It then checks GetValue and Set across storage types, Set's refusals, lookup that
 * falls back to the element type, and ParameterUtil's listing, formatting, copying and category
 * lookup.
 */
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RalveZo.Revit.Extensions;
using RalveZo.Revit.Parameters;
using RalveZo.Revit.Parameters.Shared;
using Xunit;

namespace RalveZo.Tests
{
    /// <summary>Host statics (the main-thread queue, TaskDialog's record, the extracted standard file): their tests run one at a time.</summary>
    [CollectionDefinition(Name)]
    public class HostStatics
    {
        /// <summary>
        /// The same string appears in CollectionDefinition and in each [Collection] attribute. A
        /// class whose attribute does not match runs outside this serialized group.
        /// </summary>
        public const string Name = "Revit host statics";

        public static bool Shown(string title, string text)
        {
            // Holds the record's lock while searching it. The title must match exactly, but the
            // main instruction only has to contain text.
            lock (TaskDialog.Shown) return TaskDialog.Shown.Any(d => d.Title == title && d.MainInstruction.Contains(text));
        }

        /// <summary>Points the document's application at a new empty shared parameter file and makes a group in it.</summary>
        public static (SharedParameterDb Db, DefinitionGroup Group) NewSharedFile(Document doc)
        {
            // GetTempFileName creates a new empty file with a unique name, so each test starts
            // with no shared definitions left by another.
            doc.Application.SharedParametersFilename = Path.GetTempFileName();
            var db = new SharedParameterDb(doc);
            return (db, db.MakeDefinitionGroup("Test"));
        }
    }

    [Collection(HostStatics.Name)]
    public class ParameterTests
    {
        [Fact]
        public void GetValue_and_Set_work_for_each_storage_type()
        {
            var m = new TestModel();
            var (db, group) = HostStatics.NewSharedFile(m.Doc);
            // Count is an Integer shared parameter, which gives the test its Integer storage case.
            var count = db.MakeSharedParam("Count", ParameterType.Integer, group);
            m.Run(() =>
            {
                // A third argument of true binds the parameter to each wall instance. Fire Rating,
                // bound with false, is later found on the WallType instead.
                db.CreateParameterBinding(count, new[] { BuiltInCategory.OST_Walls }, true);
                var wall = m.Walls[0];
                var integer = wall.get_Parameter(count.GUID);
                var offset = wall.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET);
                var top = wall.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE);
                var name = m.Room.get_Parameter(BuiltInParameter.ROOM_NAME);

                // The cast to object selects the untyped Set overload that these tests cover.
                Assert.True(integer.Set((object)3));
                Assert.Equal(3, integer.GetValue<int>());
                Assert.True(offset.Set((object)1.5));
                Assert.Equal(1.5, offset.GetValue());
                // An int given to the String room name is stored as the text "101".
                Assert.True(name.Set((object)101));
                Assert.Equal("101", name.GetValue<string>());
                // A plain integer id is accepted for an ElementId parameter, and GetValue hands
                // back an ElementId.
                Assert.True(top.Set((object)m.LevelAbove.Id.IntegerValue));
                Assert.Equal(m.LevelAbove.Id, top.GetValue());
                // The top is now Level 2 at 12 and the base offset is 1.5, so the derived
                // unconnected height is 12 − 1.5 = 10.5, compared to 9 decimal places.
                Assert.Equal(12 - 1.5, wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).GetValue<double>(), 9);
                // InvalidElementId clears the top constraint.
                Assert.True(top.Set((object)ElementId.InvalidElementId));
                Assert.Equal(ElementId.InvalidElementId, top.GetValue<ElementId>());
                // GetValue<int> on a Double parameter throws instead of converting the value.
                Assert.Throws<System.InvalidCastException>(() => offset.GetValue<int>());
            });
        }

        [Fact]
        public void Set_refuses_a_read_only_parameter_and_reports_a_mismatched_value()
        {
            var m = new TestModel();
            m.Run(() =>
            {
                var length = m.Walls[0].get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH);
                var offset = m.Walls[0].get_Parameter(BuiltInParameter.WALL_BASE_OFFSET);

                // Wall length is read-only. Set returns false and the value stays 20, the length
                // of the south wall from (0,0) to (20,0).
                Assert.False(length.Set((object)5.0));
                Assert.Equal(20, length.AsDouble(), 9);
                // Text that is not a number makes Set return false and leave the offset at 0. It
                // also shows an "Error - Parameter" dialog naming the parameter, its storage type
                // and the value.
                Assert.False(offset.Set((object)"two feet"));
                Assert.Equal(0, offset.AsDouble());
                Assert.True(HostStatics.Shown("Error - Parameter", "Cannot set parameter Base Offset (Double) to two feet."));
            });
        }

        [Fact]
        public void GetParameterById_falls_back_to_the_type()
        {
            var m = new TestModel();
            var (db, group) = HostStatics.NewSharedFile(m.Doc);
            var fire = db.MakeSharedParam("Fire Rating", ParameterType.Text, group);
            m.Run(() => db.CreateParameterBinding(fire, new[] { BuiltInCategory.OST_Walls }, false));
            var fireId = SharedParameterElement.Lookup(m.Doc, fire.GUID).Id;

            // A built-in parameter is found on the wall itself.
            Assert.Same(m.Walls[0], m.Walls[0].GetParameterById((int)BuiltInParameter.WALL_BASE_OFFSET).Element);
            // Fire Rating is bound to types, so the wall's lookup falls back to its WallType.
            Assert.Same(m.Walls[0].WallType, m.Walls[0].GetParameterById(fireId).Element);
            // A level has neither the parameter nor the binding, so the result is null.
            Assert.Null(m.Level.GetParameterById(fireId));
        }

        [Fact]
        public void ParameterUtil_lists_formats_matches_and_finds_parameters_of_a_category()
        {
            var m = new TestModel();
            var (db, group) = HostStatics.NewSharedFile(m.Doc);
            var fire = db.MakeSharedParam("Fire Rating", ParameterType.Text, group);
            var done = db.MakeSharedParam("Done", ParameterType.YesNo, group);
            m.Run(() =>
            {
                db.CreateParameterBinding(fire, new[] { BuiltInCategory.OST_Walls }, false);
                db.CreateParameterBinding(done, new[] { BuiltInCategory.OST_Walls }, true);
                m.Walls[0].get_Parameter(BuiltInParameter.WALL_BASE_OFFSET).Set(0.5);
                m.Walls[0].get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE).Set(m.LevelAbove.Id);
                m.Walls[0].get_Parameter(done.GUID).Set(1);
                // This runs after Walls[0] is set, so its values are what Walls[1] receives, as
                // the Text checks below confirm.
                ParameterUtil.MatchParametersOfElements(m.Walls[0], m.Walls[1]);
            });

            var (typeParameters, instanceParameters) = ParameterUtil.GetAllUniqueParametersForCategory(m.Doc, BuiltInCategory.OST_Walls);
            // Exactly one type parameter is listed for walls: the Fire Rating binding.
            Assert.Equal(new[] { "Fire Rating" }, typeParameters.Select(p => p.Definition.Name));
            Assert.Contains(instanceParameters, p => p.Definition.Name == "Done");
            Assert.Contains(instanceParameters, p => p.Id == new ElementId(BuiltInParameter.WALL_BASE_OFFSET));
            Assert.DoesNotContain(instanceParameters, p => p.Definition.Name == "Fire Rating");
            // Spaces have no bindings and the model has none of them, so both lists come back
            // empty.
            var empty = ParameterUtil.GetAllUniqueParametersForCategory(m.Doc, BuiltInCategory.OST_MEPSpaces);
            Assert.Empty(empty.typeParameters.Concat(empty.instanceParameters));

            string Text(BuiltInParameter b) => m.Walls[1].get_Parameter(b).ParameterToString();
            Assert.Equal("0.5", Text(BuiltInParameter.WALL_BASE_OFFSET));
            // An ElementId value is shown as the referenced element's name.
            Assert.Equal("Level 2", Text(BuiltInParameter.WALL_HEIGHT_TYPE));
            // 11.5 = 12 − 0.5, from the offset and top constraint copied from Walls[0].
            Assert.Equal("11.5", Text(BuiltInParameter.WALL_USER_HEIGHT_PARAM));
            // The length stays 10, the east wall's own length, because it is not taken from
            // Walls[0].
            Assert.Equal("10", Text(BuiltInParameter.CURVE_ELEM_LENGTH));
            // A YesNo value is shown as "1".
            Assert.Equal("1", m.Walls[1].get_Parameter(done.GUID).ParameterToString());
            Assert.Equal("Room", m.Room.get_Parameter(BuiltInParameter.ROOM_NAME).ParameterToString());
            // A null parameter is written as the text "null".
            Assert.Equal("null", ParameterUtil.ParameterToString(null));

            var fireId = SharedParameterElement.Lookup(m.Doc, fire.GUID).Id;
            Assert.Same(m.Walls[0], ParameterUtil.GetParameterByCategoryAndId(m.Doc, (int)BuiltInCategory.OST_Walls, (int)BuiltInParameter.WALL_BASE_OFFSET).Element);
            Assert.IsType<WallType>(ParameterUtil.GetParameterByCategoryAndId(m.Doc, BuiltInCategory.OST_Walls, fireId).Element);
            // No spaces exist in the model, so there is no element to look on.
            Assert.Null(ParameterUtil.GetParameterByCategoryAndId(m.Doc, BuiltInCategory.OST_MEPSpaces, fireId));
            // Rooms have no types to fall back on.
            Assert.Null(ParameterUtil.GetParameterByCategoryAndId(m.Doc, BuiltInCategory.OST_Rooms, fireId));
        }
    }
}
