/*
 * Gives each of three navigation buttons the same click action: returning foreground and keyboard
 * focus to the Revit window through LayoutGdWindowView.ActivateRevitWindow. Any exception from
 * that call is caught, written to debug output and sent as an analytics event named after the
 * button. The analytics event is raised only on failure, not on a successful click.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using RalveZo.Morphis.UI.ViewModels;


using RalveZo.Morphis.UI.LayoutGen;

namespace RalveZo.Morphis.UI.Controls
{
    /// <summary>
    /// Interaction logic for NavigationBar.xaml
    /// </summary>
    public partial class NavigationBar : UserControl
    {

        public NavigationBar()
        {
            InitializeComponent();
        }

        private void DrawPathBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ActivateRevitWindow catches nothing itself, so this handler's catch is what
                // keeps a failure from escaping into the WPF event dispatcher.
                LayoutGdWindowView.ActivateRevitWindow();

            }
            catch (Exception exception)
            {
                Debug.WriteLine(exception.Message);
                Revit.RevitState.AppAnalytics.TriggerAnalyticsEvent("Draw Path Button Clicked", "Error: " + exception.Message);
            }
        }

        private void EditModeBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LayoutGdWindowView.ActivateRevitWindow();
            }
            catch (Exception exception)
            {
                Debug.WriteLine(exception.Message);
                Revit.RevitState.AppAnalytics.TriggerAnalyticsEvent("Edit Button Clicked", "Error: " + exception.Message);
            }
        }

        private void SelectArrayOrientationBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LayoutGdWindowView.ActivateRevitWindow();
            }
            catch (Exception exception)
            {
                Debug.WriteLine(exception.Message);
                Revit.RevitState.AppAnalytics.TriggerAnalyticsEvent("Select Array Orientation Button Clicked", "Error: " + exception.Message);
            }
        }
    }
}
