/*
 * Turns each check into a fixed verdict: each subclass works out pass or fail from its inputs in
 * the base-constructor call, and Assertion stores that verdict with the matching message. All
 * three properties are get-only, so a recorded outcome cannot change afterwards.
 */
using System;
using Autodesk.Revit.DB;

namespace RalveZo.RevitTestKit.Assertions
{
    /// <summary>
    /// One recorded check: the test method it belongs to, whether it passed and the message for
    /// that outcome.
    /// </summary>
    public interface IAssertion
    {
        string TestMethodName { get; }
        bool Pass { get; }
        string Message { get; }
    }

    /// <summary>
    /// Evaluates its check once, when made, and picks the message matching the outcome.
    /// </summary>
    public abstract class Assertion : IAssertion
    {
        public string TestMethodName { get; }
        public bool Pass { get; }
        public string Message { get; }

        protected Assertion(string testMethodName, bool pass, string messageIfPass, string messageIfFail)
        {
            TestMethodName = testMethodName;
            Pass = pass;
            Message = pass ? messageIfPass : messageIfFail;
        }
    }

    public class IsTrueAsserion : Assertion
    {
        /// <summary>
        /// test is called during construction, so any exception it throws escapes the constructor
        /// and no assertion is made.
        /// </summary>
        public IsTrueAsserion(string testMethodName, Func<bool> test, string messageIfTrue, string messageIfFalse)
            : base(testMethodName, test(), messageIfTrue, messageIfFalse) { }
    }

    public class AreEqualAsserion : Assertion
    {
        /// <summary>
        /// Resolves to the static object.Equals, so two nulls pass and a single null fails.
        /// Otherwise expected.Equals(actual) decides, which means a boxed int 1 against a boxed
        /// long 1 fails.
        /// </summary>
        public AreEqualAsserion(string testMethodName, object expected, object actual, string messageIfEqual, string messageIfNotEqual)
            : base(testMethodName, Equals(expected, actual), messageIfEqual, messageIfNotEqual) { }
    }

    public class AreDoublesAlmostEqualAsserion : Assertion
    {
        /// <summary>
        /// The bound is inclusive: expected 2.0, actual 2.5 and tolerance 0.5 pass. A NaN on either
        /// side always fails.
        /// </summary>
        public AreDoublesAlmostEqualAsserion(string testMethodName, double expected, double actual, string messageIfEqual, string messageIfNotEqual, double tolerance)
            : base(testMethodName, System.Math.Abs(expected - actual) <= tolerance, messageIfEqual, messageIfNotEqual) { }
    }

    public class ArePointsAlmostEqualAsserion : Assertion
    {
        /// <summary>
        /// Uses the straight-line distance, so (0,0,0) against (0.1,0.1,0.1) is about 0.173 apart
        /// and fails a tolerance of 0.15. A null expected throws.
        /// </summary>
        public ArePointsAlmostEqualAsserion(string testMethodName, XYZ expected, XYZ actual, string messageIfEqual, string messageIfNotEqual, double tolerance)
            : base(testMethodName, expected.DistanceTo(actual) <= tolerance, messageIfEqual, messageIfNotEqual) { }
    }

    public class FailedAssertion : Assertion
    {
        public FailedAssertion(string testMethodName, string message)
            : base(testMethodName, false, message, message) { }
    }
}
