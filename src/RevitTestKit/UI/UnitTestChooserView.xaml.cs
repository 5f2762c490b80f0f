using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;

namespace RalveZo.RevitTestKit.UI
{
    /// <summary>
    /// Modal list of test names owned by the Revit window; the user ticks the tests to run.
    /// </summary>
    public partial class UnitTestChooserView : Window
    {
        public UnitTestChooserView(IntPtr revitHandle, IEnumerable<string> testNames, string title, string header, string runButtonText)
        {
            new WindowInteropHelper(this).Owner = revitHandle;
            InitializeComponent();
            Title = title;
            headerText.Text = header;
            runButton.Content = runButtonText;
            DataContext = new UnitTestChooserViewModel(testNames);
        }

        private void RunButton_OnClick(object sender, RoutedEventArgs e)
        {
            ((UnitTestChooserViewModel)DataContext).Run();
            DialogResult = true;
        }
    }
}
