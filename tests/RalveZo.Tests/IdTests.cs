/*
 * Exercises the add-in's Revit extension methods against a fresh TestModel built by each test. Ids
 * and storage types are converted to the add-in's own types and back. Sketch lookup and profile
 * detection are checked before and after changes made inside committed transactions. A failure
 * preprocessor is shown to decide whether Commit keeps or discards a change.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Common.Enums.Revit;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Exceptions;
using RalveZo.Revit.Extensions;
using Xunit;

namespace RalveZo.Tests
{
    public class IdTests
    {
        [Fact]
        public void Ids_and_storage_types_convert_to_the_add_ins_own_types_and_back()
        {
            var m = new TestModel();
            // Walls[2] is the north wall, running from (20,10) to (0,10).
            var id = m.Walls[2].Id.ToEvolveElementId();

            Assert.Equal(m.Walls[2].Id.IntegerValue, id.Id);
            // Assert.Same requires the id to resolve to the very element object in the document,
            // not just an equal id.
            Assert.Same(m.Walls[2], m.Doc.GetElement(id.ToElementId()));
            // The static integer overload must yield the same ElementId as the ElementId extension
            // does.
            Assert.Equal(m.Walls[2].Id, SystemExtensions.ToEvolveElementId(m.Walls[2].Id.IntegerValue).ToElementId());
            // The expected order follows the query order. Base offset is a Double, the top
            // constraint stores a level's ElementId, and Append puts the room's String name last.
            Assert.Equal(new List<ParameterStorageType> { ParameterStorageType.Double, ParameterStorageType.ElementId, ParameterStorageType.String },
                new[] { BuiltInParameter.WALL_BASE_OFFSET, BuiltInParameter.WALL_HEIGHT_TYPE }.Select(b => m.Walls[0].get_Parameter(b).StorageType)
                    .Append(m.Room.get_Parameter(BuiltInParameter.ROOM_NAME).StorageType).Select(s => s.ToEvolveParameterStorageType()));
            Assert.Equal(ParameterStorageType.Integer, StorageType.Integer.ToEvolveParameterStorageType());
            // StorageType.None maps to the value -1.
            Assert.Equal((ParameterStorageType)(-1), StorageType.None.ToEvolveParameterStorageType());
        }

        [Fact]
        public void GetSketchElementsFromElement_finds_sketches_by_a_rolled_back_delete()
        {
            var m = new TestModel();

            // The floor on Level 2 has exactly one sketch, and it is the one its SketchId names.
            var sketch = Assert.Single(m.FloorAbove.GetSketchElementsFromElement());
            Assert.Equal(m.FloorAbove.SketchId, sketch.Id);
            // The floor still resolves after the lookup, so the lookup leaves the model as it was.
            Assert.Same(m.FloorAbove, m.Doc.GetElement(m.FloorAbove.Id));
            Assert.Empty(m.Walls[0].GetSketchElementsFromElement());
            // Inside Run's open transaction the same call finds no sketches, so callers get
            // sketches only when no transaction is open.
            m.Run(() => Assert.Empty(m.FloorAbove.GetSketchElementsFromElement()));
        }

        [Fact]
        public void HasCustomProfile_is_true_once_the_wall_has_a_profile_sketch()
        {
            var m = new TestModel();
            // Walls[1] is the east wall, created without a profile.
            Assert.False(m.Walls[1].HasCustomProfile());

            // Creating the profile changes the model, so it runs inside a transaction; Run<T>
            // hands back the new sketch.
            var profile = m.Run(() => m.Walls[1].CreateProfileSketch());

            Assert.True(m.Walls[1].HasCustomProfile());
            // Once the profile exists, it is the only sketch the wall reports.
            Assert.Equal(profile.Id, Assert.Single(m.Walls[1].GetSketchElementsFromElement()).Id);
        }

        /// <summary>
        /// Records the document it was given and returns the preset Result, which lets the test
        /// steer Commit.
        /// </summary>
        class Preprocessor : IFailuresPreprocessor
        {
            public FailureProcessingResult Result;
            public Document Seen;
            public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor) { Seen = failuresAccessor.GetDocument(); return Result; }
        }

        [Fact]
        public void SetFailurePreprocessor_decides_the_commit()
        {
            var m = new TestModel();
            // Each pair maps a preprocessor answer to the commit status it must cause:
            // ProceedWithRollBack discards the transaction and Continue commits it.
            foreach (var (result, status) in new[] { (FailureProcessingResult.ProceedWithRollBack, TransactionStatus.RolledBack), (FailureProcessingResult.Continue, TransactionStatus.Committed) })
            {
                var preprocessor = new Preprocessor { Result = result };
                using (var t = new Transaction(m.Doc, "Level"))
                {
                    // SetFailurePreprocessor returns its own transaction, so the call can be
                    // chained.
                    Assert.Same(t, t.SetFailurePreprocessor(preprocessor));
                    t.Start();
                    var level = Level.Create(m.Doc, 24);
                    Assert.Equal(status, t.Commit());
                    Assert.Same(m.Doc, preprocessor.Seen);
                    // After a rollback the new level's id no longer resolves; after a commit it
                    // does.
                    Assert.Equal(status == TransactionStatus.Committed, m.Doc.GetElement(level.Id) != null);
                }
            }
        }

        [Fact]
        public void A_wall_end_outside_0_and_1_throws_RalveZoRevitException()
        {
            var m = new TestModel();
            // ToList enumerates the result, so the end-index check runs even if the method yields
            // lazily.
            var e = Assert.Throws<RalveZoRevitException>(() => m.Walls[0].GetElementsThatFormCorner(2).ToList());
            Assert.Equal("End index must be either 0 or 1", e.Message);
        }
    }
}
