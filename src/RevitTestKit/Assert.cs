/*
 * Collects test assertions into one static observable collection, which a results view can watch
 * for new rows. Each public method builds a specific assertion object and passes it through Log,
 * which appends it and hands the same object back to the caller. Shorter overloads fill in missing
 * messages, either by reusing one message for both outcomes or by passing empty strings. The
 * tolerance-based checks default to 0.00001.
 */
using System;
using System.Collections.ObjectModel;
using RalveZo.RevitTestKit.Assertions;
using Autodesk.Revit.DB;

namespace RalveZo.RevitTestKit
{
    public static class Assert
    {
        /// <summary>
        /// Shared by every caller for the life of the process. Nothing in this class removes
        /// entries, so each call adds one more.
        /// </summary>
        public static ObservableCollection<IAssertion> Assertions { get; } = new ObservableCollection<IAssertion>();

        #region Public Methods
        /// <summary>
        /// The bool is already evaluated at the call. It is wrapped in a lambda so it reaches the
        /// same assertion type as the Func overloads.
        /// </summary>
        public static IAssertion IsTrue(string testMethodName, bool test, string messageIfTrue, string messageIfFalse)
        {
            return Log(new IsTrueAsserion(testMethodName, () => test, messageIfTrue, messageIfFalse));
        }
        public static IAssertion IsTrue(string testMethodName, bool test, string message)
        {
            return IsTrue(testMethodName, test, message, message);
        }
        public static IAssertion IsTrue(string testMethodName, bool test)
        {
            return IsTrue(testMethodName, test, "", "");
        }

        /// <summary>
        /// Passes the delegate through unchanged, so when it is invoked is up to the assertion
        /// object.
        /// </summary>
        public static IAssertion IsTrue(string testMethodName, Func<bool> test, string messageIfTrue, string messageIfFalse)
        {
            return Log(new IsTrueAsserion(testMethodName, test, messageIfTrue, messageIfFalse));
        }
        public static IAssertion IsTrue(string testMethodName, Func<bool> test, string message)
        {
            return IsTrue(testMethodName, test, message, message);
        }
        public static IAssertion IsTrue(string testMethodName, Func<bool> test)
        {
            return IsTrue(testMethodName, test, "", "");
        }


        public static IAssertion AreEqual(string testMethodName, object expected, object actual, string messageIfEqual, string messageIfNotEqual)
        {
            return Log(new AreEqualAsserion(testMethodName, expected, actual, messageIfEqual, messageIfNotEqual));
        }
        public static IAssertion AreEqual(string testMethodName, object expected, object actual, string message)
        {
            return AreEqual(testMethodName, expected, actual, message, message);
        }
        public static IAssertion AreEqual(string testMethodName, object expected, object actual)
        {
            return AreEqual(testMethodName, expected, actual, "", "");
        }

        /// <summary>
        /// Every overload forwards the tolerance unchanged and follows the same message reuse
        /// pattern as AreEqual.
        /// </summary>
        public static IAssertion AreDoublesAlmostEqual(string testMethodName, double expected, double actual, string messageIfEqual, string messageIfNotEqual, double tolerance = 0.00001)
        {
            return Log(new AreDoublesAlmostEqualAsserion(testMethodName, expected, actual, messageIfEqual, messageIfNotEqual, tolerance));
        }
        public static IAssertion AreDoublesAlmostEqual(string testMethodName, double expected, double actual, string message, double tolerance = 0.00001)
        {
            return Log(new AreDoublesAlmostEqualAsserion(testMethodName, expected, actual, message, message, tolerance));
        }
        public static IAssertion AreDoublesAlmostEqual(string testMethodName, double expected, double actual, double tolerance = 0.00001)
        {
            return Log(new AreDoublesAlmostEqualAsserion(testMethodName, expected, actual, "", "", tolerance));
        }


        /// <summary>
        /// Compares Revit XYZ points. The one-message overload passes that message for both the
        /// equal and the not-equal case.
        /// </summary>
        public static IAssertion ArePointsAlmostEqual(string testMethodName, XYZ expected, XYZ actual, string messageIfEqual, string messageIfNotEqual, double tolerance = 0.00001)
        {
            return Log(new ArePointsAlmostEqualAsserion(testMethodName, expected, actual, messageIfEqual, messageIfNotEqual, tolerance));
        }
        public static IAssertion ArePointsAlmostEqual(string testMethodName, XYZ expected, XYZ actual, string message, double tolerance = 0.00001)
        {
            return Log(new ArePointsAlmostEqualAsserion(testMethodName, expected, actual, message, message, tolerance));
        }
        public static IAssertion ArePointsAlmostEqual(string testMethodName, XYZ expected, XYZ actual, double tolerance = 0.00001)
        {
            return Log(new ArePointsAlmostEqualAsserion(testMethodName, expected, actual, "", "", tolerance));
        }


        /// <summary>
        /// Records an unconditional failure; the executor uses it to report a test that threw.
        /// </summary>
        public static IAssertion Failed(string testMethodName, string message)
        {
            return Log(new FailedAssertion(testMethodName, message));
        }
        public static IAssertion Failed(string testMethodName)
        {
            return Failed(testMethodName, "");
        }
        #endregion

        #region Private Helpers
        /// <summary>
        /// Returns its argument so each public method can be a single expression.
        /// </summary>
        private static IAssertion Log(IAssertion assertion)
        {
            Assertions.Add(assertion);
            return assertion;
        }
        #endregion
    }
}
