/*
 * Code-behind for the Revit-owned layout window, which also acts as a static bridge that other
 * code uses to open and close its dialog and bottom-drawer panels. The DialogHost_OnLoaded and
 * DrawerHost_OnLoaded handlers store the hosts and their DataTemplates in static properties.
 * OpenDialogHost and OpenDrawerHost therefore do nothing until the matching Loaded handler has
 * run, and a window loaded later replaces what an earlier one stored. The module list handlers
 * keep a ListBox selection and PathLayerType.ModuleTypes in step, then queue a redraw of the
 * active design. Every event handler and host helper catches its own exceptions: most log them to
 * debug output and analytics, while OpenDialogHost, CloseDialogHost and OpenDrawerHost discard
 * them.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using RalveZo.Morphis.UI.ViewModels;
using RalveZo.Morphis.Revit;
using RalveZo.Morphis.UI.Helpers;
using System.Runtime.InteropServices;
using MaterialDesignThemes.Wpf;

namespace RalveZo.Morphis.UI.LayoutGen
{

    /// <summary>
    /// Interaction logic for LayoutGdWindowView.xaml
    /// </summary>
    public partial class LayoutGdWindowView
    {

        public LayoutGdWindowView()
        {
            // The owner is set to Revit's main window handle before the XAML loads, so under Win32
            // owner rules this window stays in front of Revit and minimizes with it.
            WindowInteropHelper wih = new WindowInteropHelper(this);
            wih.Owner = RevitState.RevitWindowHandle;
            InitializeComponent();
        }


        /// <summary>
        /// The return values of these imports are never checked, so if Windows refuses the
        /// foreground change, activation fails with no error.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hwnd);

        [DllImport("user32.dll")]
        private static extern IntPtr SetFocus(IntPtr hwnd);

        /// <summary>
        /// Brings Revit to the foreground first, then gives keyboard focus to the same handle, so
        /// the next input goes to Revit rather than to this window. The NavigationBar buttons call
        /// this, and it has no try block of its own.
        /// </summary>
        public static void ActivateRevitWindow()
        {
            var revitHWND = RevitState.RevitWindowHandle;
            SetForegroundWindow(revitHWND);
            SetFocus(revitHWND);
        }


        /// <summary>
        /// These properties are static so the static Open and Close helpers can reach them without
        /// a window instance. The Loaded handlers below fill them.
        /// </summary>
        public static DialogHost WindowDialogHost { get; set; }

        public static DataTemplate SettingsDataTemplate { get; set; }
        public static DataTemplate EditModeDataTemplate { get; set; }
        public static DataTemplate NewPathDataTemplate { get; set; }

        public static DataTemplate ModulePropertiesDataTemplate { get; set; }
        public static DrawerHost DrawerHost { get; set; }

        /// <summary>
        /// Captures the dialog host and the Settings and ModuleProperties templates. FindResource
        /// throws when a key is missing, which jumps to the catch before WindowDialogHost is
        /// assigned, so OpenDialogHost stays a no-op.
        /// </summary>
        private void DialogHost_OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialogHost = sender as DialogHost;
                if (dialogHost == null)
                    return;

                SettingsDataTemplate = FindResource("SettingsDataTemplate") as DataTemplate;
                ModulePropertiesDataTemplate = FindResource("ModulePropertiesDataTemplate") as DataTemplate;

                WindowDialogHost = dialogHost;
            }
            catch (Exception exception)
            {
                Debug.WriteLine(exception.Message);
            }
        }

        /// <summary>
        /// The view model is both DataContext and Content, so the chosen template binds straight to
        /// it. For example, OpenDialogHost(vm, HostDataTemplate.Settings) wraps vm in
        /// SettingsDataTemplate and runs DialogHost's open command against the stored host.
        /// </summary>
        public static void OpenDialogHost(BaseViewModel dataContextViewModel, HostDataTemplate dialogHostTemplate)
        {
            try
            {
                if (dataContextViewModel == null || WindowDialogHost == null)
                    return;

                var dialogContentControl = new ContentControl()
                {
                    DataContext = dataContextViewModel,
                    Content = dataContextViewModel
                };

                // Any value other than Settings or EditModule leaves ContentTemplate unset, so WPF
                // applies its usual template lookup for the view model's type.
                switch (dialogHostTemplate)
                {
                    case HostDataTemplate.Settings:
                        dialogContentControl.ContentTemplate = SettingsDataTemplate;
                        break;
                    case HostDataTemplate.EditModule:
                        dialogContentControl.ContentTemplate = ModulePropertiesDataTemplate;
                        break;
                }

                DialogHost.OpenDialogCommand.Execute(dialogContentControl, WindowDialogHost);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        public static void CloseDialogHost()
        {
            try
            {
                if (WindowDialogHost == null)
                    return;

                // A null parameter closes the dialog that the stored host is showing, with no
                // result value.
                DialogHost.CloseDialogCommand.Execute(null, WindowDialogHost);
            }
            catch (Exception)
            {
                // ignored
            }
        }


        /// <summary>
        /// On Return, this writes the TextBox text to its bound source at once instead of waiting
        /// for the binding's own update trigger. Other keys, and text boxes without a Text binding,
        /// change nothing.
        /// </summary>
        private void TextBox_KeyEnterUpdate(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key != Key.Return)
                    return;

                var tBox = (TextBox)sender;
                DependencyProperty prop = TextBox.TextProperty;

                var binding = BindingOperations.GetBindingExpression(tBox, prop);
                binding?.UpdateSource();
            }
            catch (Exception exception)
            {
                Debug.WriteLine(exception.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Text Box key enter update", "Error: " + exception.Message);
            }
        }

        #region Modules and Paths Edit Tab


        private void ModulesSelections_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // SelectionChanged is a routed event, so it can arrive from a nested selector. The
                // ListBox and PathLayerTypeViewModel checks ignore events that don't come from
                // this list.
                var listBox = e.Source as ListBox;
                if (listBox == null)
                    return;

                var pathLayerTypeViewModel = listBox.DataContext as PathLayerTypeViewModel;
                if (pathLayerTypeViewModel == null)
                    return;

                // Copies the UI change into the model: removals first, then additions. The
                // Contains guard stops a module already in ModuleTypes from being added twice. For
                // example, with a model of [A, B], deselecting B and picking C gives RemovedItems
                // {B} and AddedItems {C}, leaving [A, C].
                foreach (ModuleTypeViewModel removedItem in e.RemovedItems)
                    pathLayerTypeViewModel.PathLayerType.ModuleTypes.Remove(removedItem.GetModuleType());

                foreach (var moduleType in e.AddedItems)
                {
                    var addedModuleType = ((ModuleTypeViewModel)moduleType).GetModuleType();
                    if (!pathLayerTypeViewModel.PathLayerType.ModuleTypes.Contains(addedModuleType))
                        pathLayerTypeViewModel.PathLayerType.ModuleTypes.Add(addedModuleType);
                }

                // The redraw is queued to the Main route of the Revit execution queue rather than
                // called directly from the UI event. It is queued after every selection change
                // that reaches this point.
                global::RalveZo.Revit.CommandQueue.RevitExecutionQueue.Enqueue(()=>Direct3D.Layout.DrawLayoutCache.Instance.UpdateActiveDesign(), global::RalveZo.Revit.CommandQueue.ThreadRouter.Main);
            }
            catch (Exception exception)
            {
                Debug.WriteLine(exception.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Modules Selection Changed", "Error: " + exception.Message);
            }
        }

        /// <summary>
        /// When the list loads, this restores each item's selection from SelectedModules and tints
        /// it with its module type's color.
        /// </summary>
        private void ModulesSelections_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                var listBox = e.Source as ListBox;
                if (listBox == null)
                    return;

                var pathLayerTypeViewModel = listBox.DataContext as PathLayerTypeViewModel;
                if (pathLayerTypeViewModel == null)
                    return;

                foreach (ModuleTypeViewModel moduleSelection in listBox.Items)
                {
                    // ContainerFromItem returns null for items whose container has not been
                    // generated yet, for example under virtualization. Those items are skipped and
                    // keep their default selection and background.
                    var lbItem = listBox.ItemContainerGenerator.ContainerFromItem(moduleSelection) as ListBoxItem;
                    if (lbItem != null)
                    {
                        // Setting IsSelected can raise ModulesSelections_SelectionChanged. Its
                        // Contains guard keeps re-selected modules from being duplicated in
                        // ModuleTypes, though a redraw is still queued.
                        if (pathLayerTypeViewModel.SelectedModules.Contains(moduleSelection))
                            lbItem.IsSelected = true;
                        else
                            lbItem.IsSelected = false;

                        lbItem.Background = new System.Windows.Media.SolidColorBrush(moduleSelection.GetModuleType().Color);

                    }
                }
            }
            catch (Exception exception)
            {
                Debug.WriteLine(exception.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Modules Selection Loaded", "Error: " + exception.Message);
            }
        }

        #endregion

        private void MinimizeButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var dependencyObject = sender as DependencyObject;
                if (dependencyObject != null)
                {
                    //get the parent window of the dependency object  
                    var window = Window.GetWindow(dependencyObject);
                    // Only a window whose DataContext is a LayoutGdControlViewModel is minimized;
                    // any other window is left as it is.
                    if (window != null && window.DataContext is LayoutGdControlViewModel)
                        window.WindowState = WindowState.Minimized;
                }
            }
            catch (Exception exception)
            {
                Debug.WriteLine(exception.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Draw Path Button Clicked", "Error: " + exception.Message);
            }
        }

        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var dependencyObject = sender as DependencyObject;
                if (dependencyObject != null)
                {
                    //get the parent window of the dependency object  
                    var window = Window.GetWindow(dependencyObject);
                    // Closes whichever window contains the button, without the DataContext check
                    // that the minimize handler makes.
                    window?.Close();
                }
            }
            catch (Exception exception)
            {
                Debug.WriteLine(exception.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Draw Path Button Clicked", "Error: " + exception.Message);
            }
        }

        private void LogOutButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var dependencyObject = sender as DependencyObject;
                if (dependencyObject != null)
                {
                    //get the parent window of the dependency object  
                    var window = Window.GetWindow(dependencyObject);
                    if (window != null)
                    {
                        // The window is passed as the parameter to both CanExecute and Execute, so
                        // logout runs only when the view model allows it for this window.
                        if (window.DataContext is LayoutGdControlViewModel layoutGdControlViewModel && layoutGdControlViewModel.LogoutCommand.CanExecute(window))
                            layoutGdControlViewModel.LogoutCommand.Execute(window);
                    }
                }
            }
            catch (Exception exception)
            {
                Debug.WriteLine(exception.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Draw Path Button Clicked", "Error: " + exception.Message);
            }
        }


        #region Drawer View

        /// <summary>
        /// The view model becomes both DataContext and Content. SelectedPathProperties selects
        /// EditModeDataTemplate, NewPath selects NewPathDataTemplate, and any other value leaves no
        /// template assigned.
        /// </summary>
        public static void OpenDrawerHost(LayoutGdControlViewModel layoutGdControlViewModel, HostDataTemplate drawerHostTemplate)
        {
            try
            {
                if (DrawerHost == null)
                    return;

                var dialogContentControl = new ContentControl()
                {
                    DataContext = layoutGdControlViewModel,
                    Content = layoutGdControlViewModel
                };

                switch (drawerHostTemplate)
                {
                    case HostDataTemplate.SelectedPathProperties:
                        dialogContentControl.ContentTemplate = EditModeDataTemplate;
                        break;
                    case HostDataTemplate.NewPath:
                        dialogContentControl.ContentTemplate = NewPathDataTemplate;
                        break;
                }

                // Content is replaced before the drawer opens, so each call shows the requested
                // panel even when the drawer is already open.
                DrawerHost.BottomDrawerContent = dialogContentControl;
                DrawerHost.IsBottomDrawerOpen = true;
            }
            catch (Exception)
            {
                // ignored
            }
        }


        public static void CloseDrawerHost()
        {
            try
            {
                if (DrawerHost == null)
                    return;

                // This only closes the drawer; BottomDrawerContent stays assigned until the next
                // OpenDrawerHost replaces it.
                DrawerHost.IsBottomDrawerOpen = false;
            }
            catch (Exception exception)
            {
                Debug.WriteLine(exception.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("DrawerHost closed", "Error: " + exception.Message);
            }
        }

        private void DrawerHost_OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var drawerHost = sender as DrawerHost;
                // The drawer host is captured only when its DataContext is a
                // LayoutGdControlViewModel, matching the view model type that OpenDrawerHost
                // expects.
                if (drawerHost == null || !(drawerHost.DataContext is LayoutGdControlViewModel))
                    return;

                // Templates are resolved before DrawerHost is assigned. A missing resource key
                // therefore throws first, DrawerHost is never set, and OpenDrawerHost stays a
                // no-op.
                EditModeDataTemplate = FindResource("EditModeDataTemplate") as DataTemplate;
                NewPathDataTemplate = FindResource("NewPathDataTemplate") as DataTemplate;

                DrawerHost = drawerHost;
            }
            catch (Exception exception)
            {
                Debug.WriteLine(exception.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("DrawerHost On Loaded", "Error: " + exception.Message);
            }
        }

        #endregion


    }
}
