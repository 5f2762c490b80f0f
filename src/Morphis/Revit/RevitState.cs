using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RalveZo.Morphis.Models.Settings;

namespace RalveZo.Morphis.Revit
{
    /// <summary>
    /// What the add-in shares across its windows and jigs; the command that opens the window fills
    /// UiApplication, RevitWindowHandle and LayoutGenSettings.
    /// </summary>
    public static class RevitState
    {
        public static string AppVersion { get; } = typeof(RevitState).Assembly.GetName().Version.ToString(3);

        public static UIApplication UiApplication { get; set; }

        /// <summary>
        /// Revit's main window, owner of the add-in's window.
        /// </summary>
        public static IntPtr RevitWindowHandle { get; set; }

        public static AppAnalytics AppAnalytics { get; } = new AppAnalytics();

        /// <summary>
        /// While on, every change to the Revit document regenerates the layout.
        /// </summary>
        public static bool LiveChanges { get; set; } = true;

        public static LayoutGenSettings LayoutGenSettings { get; set; }

        /// <summary>
        /// The categories whose family or group types a module can be baked as.
        /// </summary>
        public static IList<Tuple<string, BuiltInCategory>> SupportedCategories { get; } = new List<Tuple<string, BuiltInCategory>>
        {
            Tuple.Create("Furniture", BuiltInCategory.OST_Furniture),
            Tuple.Create("Casework", BuiltInCategory.OST_Casework),
            Tuple.Create("Specialty Equipment", BuiltInCategory.OST_SpecialityEquipment),
            Tuple.Create("Generic Models", BuiltInCategory.OST_GenericModel),
            Tuple.Create("Model Groups", BuiltInCategory.OST_IOSModelGroups)
        };
    }
}
