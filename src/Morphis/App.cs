using System.Reflection;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using RalveZo.Morphis.Commands;
using RalveZo.Morphis.Revit;
using RalveZo.Morphis.UI.LayoutGen;
using RalveZo.Revit.CommandQueue;

namespace RalveZo.Morphis
{
    /// <summary>
    /// The add-in's start, named by RalveZo.Morphis.addin: sets up the main-thread queue, the live
    /// document updates and the ribbon button that opens Morphis.
    /// </summary>
    public class App : IExternalApplication
    {
        public Result OnStartup(UIControlledApplication application)
        {
            RevitExecutionQueue.SetExternalEvent(ExternalEvent.Create(new RevitExecutionQueue()));
            application.ControlledApplication.DocumentChanged += OnDocumentChanged;

            var panel = application.CreateRibbonPanel("Morphis");
            panel.AddItem(new PushButtonData(nameof(ShowMorphisCommand), "Morphis",
                Assembly.GetExecutingAssembly().Location, typeof(ShowMorphisCommand).FullName));

            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            application.ControlledApplication.DocumentChanged -= OnDocumentChanged;
            return Result.Succeeded;
        }

        private static void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            if (RevitState.LiveChanges)
                LayoutGdControlViewModel.RunUpdate();
        }
    }
}
