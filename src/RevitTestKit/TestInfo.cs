/*
 * Pairs a test class instance with one of its methods and the RevitUnitTestAttribute found on that
 * method, so the executor can invoke and label the test later.
 */
using System.Reflection;

namespace RalveZo.RevitTestKit
{
    public class TestInfo
    {
        public object ObjectInstance { get; }
        public MethodInfo MethodInfo { get; }
        public RevitUnitTestAttribute UnitTestAttribute { get; }

        public TestInfo(object objectInstance, MethodInfo methodInfo, RevitUnitTestAttribute unitTestAttribute)
        {
            ObjectInstance = objectInstance;
            MethodInfo = methodInfo;
            UnitTestAttribute = unitTestAttribute;
        }
    }
}
