/*
 * Tests the shared-parameter text parser, the SharedParameterDb wrapper over the application's
 * shared parameter file, category bindings and loading shared parameters into a family.
 * StandardFile copies the library's standard file to a temp path, so each test edits only its own
 * copy. The tests set the application's SharedParametersFilename and read shown messages through
 * HostStatics. The class therefore sits in the HostStatics xUnit collection, whose tests do not
 * run in parallel with one another.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Revit.Parameters;
using RalveZo.Revit.Parameters.Shared;
using Xunit;

namespace RalveZo.Tests
{
    [Collection(HostStatics.Name)]
    public class SharedParameterTests
    {
        /// <summary>
        /// The five GUIDs in the order the standard file lists them, which the parser test compares
        /// exactly.
        /// </summary>
        static readonly string[] StandardGuids =
        {
            RalveZoParameterIds.JsonSettingStringGuid, RalveZoParameterIds.ProcessedGuid, RalveZoParameterIds.AssociatedElementIdGuid,
            RalveZoParameterIds.AssociatedViewIdsGuid, RalveZoParameterIds.JsonTaskStringGuid
        };

        /// <summary>A copy of the standard file extracted from the library, so a test may change it.</summary>
        static string StandardFile()
        {
            // GetTempFileName already creates an empty file at this path, so the copy must be
            // allowed to overwrite it.
            var copy = Path.GetTempFileName();
            File.Copy(ParameterUtil.DownloadRalveZoStandardAppSharedParameterFile(), copy, true);
            return copy;
        }

        [Fact]
        public void Parser_reads_the_standard_file_and_deletes_definitions_by_guid()
        {
            var parser = new SharedParameterFileParser(StandardFile());

            // Each returned line is a tab-separated PARAM record whose second field is the GUID.
            Assert.Equal(StandardGuids, parser.ReadSharedParametersFromFile().Select(l => l.Split('\t')[1]));
            parser.DeleteSharedParameterFromFile(RalveZoParameterIds.ProcessedGuid);
            parser.DeleteSharedParametersFromFile(new[] { RalveZoParameterIds.JsonSettingStringGuid, RalveZoParameterIds.JsonTaskStringGuid });
            // After one single and one batch delete, only the third and fourth GUIDs remain, still
            // in their original order.
            Assert.Equal(new[] { StandardGuids[2], StandardGuids[3] }, parser.ReadSharedParametersFromFile().Select(l => l.Split('\t')[1]));

            var m = new TestModel();
            // Pointing the application at the edited copy shows that Revit's own reader sees the
            // same two definitions that the parser left.
            m.Doc.Application.SharedParametersFilename = parser.FilePath;
            Assert.Equal(new[] { "AssociatedElementId", "AssociatedViewIds" }, new SharedParameterDb(m.Doc).GetAllSharedParameters().Select(d => d.Name));
        }

        [Fact]
        public void SharedParameterDb_swaps_the_file_lists_and_makes_definitions_then_restores_it()
        {
            var m = new TestModel();
            var app = m.Doc.Application;
            var db = new SharedParameterDb(m.Doc);
            var standard = StandardFile();

            // Swapping in the standard copy reports success and hands back the previous file name,
            // which is null for this model.
            Assert.True(db.UpdateSharedParamFile(standard, out var previous));
            Assert.Null(previous);
            // All five definitions are found, and all of them are in the RalveZo group, so an
            // unknown group yields an empty result.
            Assert.Equal(5, db.GetAllSharedParameters().Count());
            Assert.Equal(new[] { "JsonSettingString", "Processed", "AssociatedElementId", "AssociatedViewIds", "JsonTaskString" },
                db.GetSharedParametersInGroup("RalveZo").Select(d => d.Name));
            Assert.Empty(db.GetSharedParametersInGroup("Other"));
            // Lookup by GUID and lookup by name plus group both resolve to definitions from the
            // current file.
            Assert.Equal("Processed", db.GetExternalDefinitionFromCurrentSharedParamFileByGuid(new Guid(RalveZoParameterIds.ProcessedGuid)).Name);
            Assert.Equal(new Guid(RalveZoParameterIds.JsonTaskStringGuid), db.GetExternalDefinition("JsonTaskString", "RalveZo").GUID);

            // The current file is still the standard copy, so the new definition is written there.
            // Re-reading that copy with the parser finds a PARAM line holding the new GUID, the
            // name and LENGTH as its data type.
            var made = db.MakeSharedParam("Module Width", ParameterType.Length, db.MakeDefinitionGroup("Layout"));
            Assert.Contains(new SharedParameterFileParser(standard).ReadSharedParametersFromFile(),
                l => l.StartsWith($"PARAM\t{made.GUID}\tModule Width\tLENGTH\t"));

            // Swapping back to the null previous name returns the standard path as the file
            // replaced. With no file set, no definitions are found and the name lookup returns
            // null rather than throwing.
            Assert.True(db.UpdateSharedParamFile(previous, out var swapped));
            Assert.Equal(standard, swapped);
            Assert.Empty(db.GetAllSharedParameters());
            Assert.Null(db.GetExternalDefinition("JsonTaskString", "RalveZo"));
        }

        [Fact]
        public void CreateParameterBinding_binds_as_instance_or_type_once()
        {
            var m = new TestModel();
            var (db, group) = HostStatics.NewSharedFile(m.Doc);
            var tag = db.MakeSharedParam("Tag", ParameterType.Text, group);
            var rating = db.MakeSharedParam("Rating", ParameterType.Text, group);

            m.Run(() =>
            {
                // The first binding of tag, to Rooms as an instance parameter, succeeds. A second
                // binding of the same definition returns false, and the wall checks below show
                // that Walls was not added. Passing false for rating puts it on the wall type, not
                // on the wall.
                Assert.True(db.CreateParameterBinding(tag, new[] { BuiltInCategory.OST_Rooms }, true));
                Assert.False(db.CreateParameterBinding(tag, new[] { BuiltInCategory.OST_Walls }, true));
                Assert.True(db.CreateParameterBinding(rating, new[] { BuiltInCategory.OST_Walls }, false));
            });

            Assert.NotNull(m.Room.get_Parameter(tag.GUID));
            Assert.Null(m.Walls[0].get_Parameter(tag.GUID));
            Assert.Null(m.Walls[0].get_Parameter(rating.GUID));
            Assert.NotNull(m.Walls[0].WallType.get_Parameter(rating.GUID));
            Assert.True(db.CheckCategoryForSharedParameter(BuiltInCategory.OST_Rooms, tag));
            Assert.False(db.CheckCategoryForSharedParameter(BuiltInCategory.OST_Walls, tag));
            // The GUID-string overload answers the same as the definition overload.
            Assert.True(db.CheckCategoryForSharedParameter(BuiltInCategory.OST_Rooms, tag.GUID.ToString()));
            Assert.True(db.CheckCategoryForSharedParameter(BuiltInCategory.OST_Walls, rating.GUID.ToString()));
            Assert.False(db.CheckCategoryForSharedParameter(BuiltInCategory.OST_Floors, rating.GUID.ToString()));
        }

        [Fact]
        public void CheckElementForSharedParameter_adds_a_missing_parameter_to_the_category_and_restores_the_file()
        {
            var m = new TestModel();
            var (db, _) = HostStatics.NewSharedFile(m.Doc);
            var user = m.Doc.Application.SharedParametersFilename;
            var standard = StandardFile();
            var processed = new Guid(RalveZoParameterIds.ProcessedGuid);

            // The room lacks Processed, so the call binds it from the standard copy to the Rooms
            // category. Afterwards no transaction is left open and the user's shared parameter
            // file name is back in place. Only Rooms gained it, so the wall below still lacks it.
            Assert.True(db.CheckElementForSharedParameter(standard, m.Room, RalveZoParameterIds.ProcessedGuid));
            Assert.False(m.Doc.IsModifiable);
            Assert.Equal(user, m.Doc.Application.SharedParametersFilename);
            Assert.Null(m.Walls[0].get_Parameter(processed));

            // The call works both inside the caller's transaction and without one. Walls[3], never
            // passed, has the parameter too because the binding applies to the whole category, and
            // it stores an integer.
            m.Run(() => Assert.True(db.CheckElementForSharedParameter(standard, m.Walls[0], RalveZoParameterIds.ProcessedGuid)));
            Assert.True(db.CheckElementForSharedParameter(standard, m.Walls[1], RalveZoParameterIds.ProcessedGuid));
            Assert.NotNull(m.Room.get_Parameter(processed));
            Assert.Equal(StorageType.Integer, m.Walls[3].get_Parameter(processed).StorageType);
        }

        [Fact]
        public void AddSharedParametersToFamily_adds_what_loads_and_reports_what_fails()
        {
            var m = new TestModel();
            var family = m.Doc.Application.NewFamilyDocument("Generic Model.rft");
            family.Application.SharedParametersFilename = StandardFile();

            // The list holds an unknown name and a second Processed. Only Processed and
            // AssociatedElementId are added, once each and as instance parameters, and the
            // repeated Processed is the one reported as failing to load.
            new SharedParameterDb(family).AddSharedParametersToFamily(family.FamilyManager, "RalveZo", new[] { "Processed", "Unknown", "AssociatedElementId", "Processed" });

            Assert.Equal(new[] { "Processed", "AssociatedElementId" }, family.FamilyManager.GetParameters().Select(p => p.Definition.Name));
            Assert.True(family.FamilyManager.GetParameters().All(p => p.IsInstance));
            Assert.True(HostStatics.Shown("Error - Loading Shared Parameter", "Cannot load the Processed shared parameter."));
        }
    }
}
