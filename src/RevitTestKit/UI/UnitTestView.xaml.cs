using System;
using System.Windows;
using System.Windows.Interop;

namespace RalveZo.RevitTestKit.UI
{
    /// <summary>
    /// Results window owned by the Revit window: progress over the chosen tests and the
    /// assertions grouped by test method.
    /// </summary>
    public partial class UnitTestView : Window
    {
        public UnitTestView(IntPtr revitHandle, int testCount)
        {
            new WindowInteropHelper(this).Owner = revitHandle;
            InitializeComponent();
            DataContext = new UnitTestViewModel(testCount);
        }
    }
}
