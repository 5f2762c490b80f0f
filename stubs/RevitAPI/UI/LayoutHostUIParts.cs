// Stand-in for the Revit UI members Morphis's start and picks use (Autodesk.Revit.UI): external applications and commands, the ribbon, the main window, picks without a prompt.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public partial interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public partial interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public partial class ExternalCommandData
    {
        // Host part (not Revit API): the host hands this to a command it runs.
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
    }

    public partial class UIApplication
    {
        /// <summary>The host process's main window.</summary>
        public IntPtr MainWindowHandle => Process.GetCurrentProcess().MainWindowHandle;
    }

    /// <summary>The application and ribbon as add-ins see them in OnStartup.</summary>
    public partial class UIControlledApplication
    {
        readonly List<RibbonPanel> panels = new List<RibbonPanel>();

        // Host part (not Revit API): the host makes it for its add-ins' start-up.
        public UIControlledApplication(Application application) { ControlledApplication = new ControlledApplication(application); }

        public ControlledApplication ControlledApplication { get; }

        /// <summary>A new panel on the Add-Ins tab; panel names are unique.</summary>
        public RibbonPanel CreateRibbonPanel(string panelName)
        {
            if (panels.Any(p => p.Name == panelName)) throw new Exceptions.ArgumentException("A panel with this name already exists.");
            var panel = new RibbonPanel(panelName);
            panels.Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels() => panels.ToList();
    }

    public partial class RibbonPanel
    {
        readonly List<RibbonItem> items = new List<RibbonItem>();
        internal RibbonPanel(string name) { Name = name; }
        public string Name { get; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            if (items.Any(i => i.Name == itemData.Name)) throw new Exceptions.ArgumentException("An item with this name already exists on the panel.");
            var data = (PushButtonData)itemData;
            var button = new PushButton { Name = data.Name, ItemText = data.Text, AssemblyName = data.AssemblyName, ClassName = data.ClassName };
            items.Add(button);
            return button;
        }

        public IList<RibbonItem> GetItems() => items.ToList();
    }

    public abstract partial class RibbonItemData
    {
        protected RibbonItemData(string name, string text) { Name = name; Text = text; }
        public string Name { get; }
        public string Text { get; set; }
    }

    public partial class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
    }

    public abstract partial class RibbonItem
    {
        public string Name { get; internal set; }
        public string ItemText { get; set; }
    }

    public partial class RibbonButton : RibbonItem { }

    /// <summary>A button that runs the external command ClassName from AssemblyName.</summary>
    public partial class PushButton : RibbonButton
    {
        public string AssemblyName { get; internal set; }
        public string ClassName { get; internal set; }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public partial class Selection
    {
        public Reference PickObject(ObjectType objectType) => PickObject(objectType, null, "");
        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter) => PickObject(objectType, selectionFilter, "");
    }
}
