/*
 * Checks each KitAssert helper against one table of calls. Every call must record exactly one
 * assertion in the shared static KitAssert.Assertions list and return that same object. The
 * recorded assertion must also carry the test name "T" and the pass flag and message the table
 * expects.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using RalveZo.RevitTestKit.Assertions;
using Xunit;
using KitAssert = RalveZo.RevitTestKit.Assert;

namespace RalveZo.Tests
{
    // KitAssert.Assertions is static: every test touching it lives in this one class, which xunit runs sequentially.
    public class AssertTests
    {
        /// <summary>
        /// With two messages, the first is reported on pass and the second on fail; a delegate with
        /// one message reports it either way, and one with no message reports an empty string. The
        /// default double tolerance accepts a gap of 5e-6 but not 1e-4, while a trailing 0.1 lets a
        /// gap of 0.05 pass.
        /// </summary>
        public static IEnumerable<object[]> Cases => new List<object[]>
        {
            Case(() => KitAssert.IsTrue("T", true, "yes", "no"), true, "yes"),
            Case(() => KitAssert.IsTrue("T", 1 > 2, "yes", "no"), false, "no"),
            Case(() => KitAssert.IsTrue("T", () => 2 > 1, "same"), true, "same"),
            Case(() => KitAssert.IsTrue("T", () => false), false, ""),
            Case(() => KitAssert.AreEqual("T", "a", "a", "eq", "ne"), true, "eq"),
            Case(() => KitAssert.AreEqual("T", 1, 2, "eq", "ne"), false, "ne"),
            Case(() => KitAssert.AreDoublesAlmostEqual("T", 1.0, 1.000005, "eq", "ne"), true, "eq"),
            Case(() => KitAssert.AreDoublesAlmostEqual("T", 1.0, 1.0001, "eq", "ne"), false, "ne"),
            Case(() => KitAssert.AreDoublesAlmostEqual("T", 1.0, 1.05, "m", 0.1), true, "m"),
            Case(() => KitAssert.ArePointsAlmostEqual("T", new XYZ(1, 2, 3), new XYZ(1, 2, 3.000001), "eq", "ne"), true, "eq"),
            Case(() => KitAssert.ArePointsAlmostEqual("T", new XYZ(1, 2, 3), new XYZ(1, 2.1, 3), "eq", "ne"), false, "ne"),
            Case(() => KitAssert.Failed("T", "threw"), false, "threw"),
        };

        /// <summary>
        /// The call stays a delegate, so it runs inside the test after the list is cleared, not
        /// when xunit builds the case data.
        /// </summary>
        private static object[] Case(Func<IAssertion> record, bool pass, string message) => new object[] { record, pass, message };

        [Theory]
        [MemberData(nameof(Cases))]
        public void Assert_RecordsOutcomeAndMessage(Func<IAssertion> record, bool pass, string message)
        {
            // This drops records left by earlier cases, so Single sees only this call's record.
            KitAssert.Assertions.Clear();

            var assertion = record();

            Assert.Same(assertion, Assert.Single(KitAssert.Assertions));
            Assert.Equal("T", assertion.TestMethodName);
            Assert.Equal(pass, assertion.Pass);
            Assert.Equal(message, assertion.Message);
        }
    }
}
