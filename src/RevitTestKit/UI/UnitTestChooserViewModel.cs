/*
 * Holds the test chooser's state: the constructor makes one unticked choice per distinct name, and
 * the dialog's Run button calls Run, which copies the ticked names into userSelection in list
 * order.
 */
using System.Collections.Generic;
using System.Linq;

namespace RalveZo.RevitTestKit.UI
{
    /// <summary>
    /// One entry per test name (overloads share it); DialogResult stays null unless Run is chosen.
    /// </summary>
    public class UnitTestChooserViewModel
    {
        public List<TestChoice> Tests { get; }
        public bool? DialogResult { get; private set; }
        public List<string> userSelection { get; private set; } = new List<string>();

        public UnitTestChooserViewModel(IEnumerable<string> testNames)
        {
            // Distinct keeps first-seen order, so the names A, B, A give two choices, A then B.
            Tests = testNames.Distinct().Select(x => new TestChoice { Name = x }).ToList();
        }

        public void Run()
        {
            userSelection = Tests.Where(x => x.IsSelected).Select(x => x.Name).ToList();
            DialogResult = true;
        }
    }

    public class TestChoice
    {
        public string Name { get; set; }
        public bool IsSelected { get; set; }
    }
}
