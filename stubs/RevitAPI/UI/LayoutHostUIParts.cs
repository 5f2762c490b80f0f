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

        public ControlledApplication ControlledApplication { get; }

        /// <summary>A new panel on the Add-Ins tab; panel names are unique.</summary>
        public RibbonPanel CreateRibbonPanel(string panelName)
        {
            if (panels.Any(p => p.Name == panelName)) throw new Exceptions.ArgumentException("A panel with this name already exists.");
            var panel = new RibbonPanel(panelName);
            panels.Add(panel);
            return panel;
        }
    }

    public partial class RibbonPanel
    {
        readonly List<RibbonItem> items = new List<RibbonItem>();
        internal RibbonPanel(string name) { Name = name; }
        public string Name { get; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            if (items.Any(i => i.Name == itemData.Name)) throw new Exceptions.ArgumentException("An item with this name already exists on the panel.");
            // Every item becomes a PushButton whatever kind of data is passed, whereas Revit
            // returns the item kind that matches the data.
            var button = new PushButton { Name = itemData.Name };
            items.Add(button);
            return button;
        }
    }

    public abstract partial class RibbonItemData
    {
        protected RibbonItemData(string name, string text) { Name = name; }
        public string Name { get; }
    }

    public partial class PushButtonData : RibbonItemData
    {
        /// <summary>
        /// The text, assembly name and class name are dropped here, so the button keeps only its
        /// name and runs no command. In Revit the data carries the label and the command class that
        /// runs on a press.
        /// </summary>
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text) { }
    }

    public abstract partial class RibbonItem
    {
        public string Name { get; internal set; }
    }

    public partial class RibbonButton : RibbonItem { }

    public partial class PushButton : RibbonButton { }
}

namespace Autodesk.Revit.UI.Selection
{
    public partial class Selection
    {
        public Reference PickObject(ObjectType objectType) => PickObject(objectType, null, "");
        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter) => PickObject(objectType, selectionFilter, "");
    }
}
