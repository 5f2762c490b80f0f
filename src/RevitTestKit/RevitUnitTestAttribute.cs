/*
 * Marks a method as a Revit unit test, with an optional display name and description that both
 * default to empty strings.
 */
using System;

namespace RalveZo.RevitTestKit
{
    public class RevitUnitTestAttribute : Attribute
    {
        public string TestName { get; private set; }
        public string Description { get; private set; }

        public RevitUnitTestAttribute(string testName = "", string description = "")
        {
            TestName = testName;
            Description = description;
        }
    }
}
