// Stand-in for the Revit UI (Autodesk.Revit.UI): application and document, selection with picks the host answers, task dialogs, external events run on the host's main thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace Autodesk.Revit.UI
{
    public partial class UIApplication
    {
        public UIApplication(Application application) { Application = application; }
        public Application Application { get; }
        public UIDocument ActiveUIDocument { get; private set; }

        // Host part (not Revit API): opens a document in the UI and makes it the active one.
        public UIDocument Activate(Document document) => ActiveUIDocument = new UIDocument(document);
    }

    public partial class UIDocument
    {
        public UIDocument(Document document) { Document = document; Selection = new Selection.Selection(document); }
        public Document Document { get; }
        public Selection.Selection Selection { get; }
        static readonly ConditionalWeakTable<Document, List<UIView>> openViews = new ConditionalWeakTable<Document, List<UIView>>();
        public View ActiveView
        {
            get => Document.ActiveView;
            set
            {
                Document.activeViewId = value?.Id ?? throw new Exceptions.ArgumentNullException("ActiveView");
                var views = openViews.GetOrCreateValue(Document);
                if (views.All(v => v.ViewId != value.Id)) views.Add(new UIView(value));
            }
        }
        public IList<UIView> GetOpenUIViews() => openViews.GetOrCreateValue(Document).Where(v => Document.GetElement(v.ViewId) is View).ToList();
        public View ActiveGraphicalView => ActiveView is View v && !(v is ViewSheet) ? v : null;
    }

    /// <summary>An open view's window, zoomed to the view's crop box.</summary>
    public partial class UIView
    {
        readonly View view;
        internal UIView(View view) { this.view = view; ViewId = view.Id; }
        public ElementId ViewId { get; }

        // Host part (not Revit API): where the view's window lies on the screen.
        public Rectangle HostWindow { get; set; } = new Rectangle(0, 0, 1600, 900);

        public Rectangle GetWindowRectangle() => HostWindow;
        public IList<XYZ> GetZoomCorners()
        {
            var box = view.CropBox;
            return new List<XYZ> { box.Transform.OfPoint(box.Min), box.Transform.OfPoint(box.Max) };
        }
    }

    public enum TaskDialogResult { None, Ok, Cancel, Yes, No, Close }

    public partial class TaskDialog
    {
        // Host part (not Revit API): the dialogs shown (title, instruction).
        public static readonly List<(string Title, string MainInstruction)> Shown = new List<(string, string)>();

        /// <summary>This dialog has only the Close button, which the user presses.</summary>
        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            lock (Shown) Shown.Add((title, mainInstruction));
            return TaskDialogResult.Close;
        }
    }

    public partial interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public enum ExternalEventRequest { Accepted, Pending }

    /// <summary>A raised event waits in the host's queue until the host's main thread runs its handler.</summary>
    public partial class ExternalEvent
    {
        static readonly BlockingCollection<ExternalEvent> raised = new BlockingCollection<ExternalEvent>();
        readonly IExternalEventHandler handler;
        int pending;
        ExternalEvent(IExternalEventHandler handler) { this.handler = handler; }

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler ?? throw new Exceptions.ArgumentNullException("handler"));
        public ExternalEventRequest Raise()
        {
            if (Interlocked.Exchange(ref pending, 1) == 1) return ExternalEventRequest.Pending;
            raised.Add(this);
            return ExternalEventRequest.Accepted;
        }

        // Host part (not Revit API): the host's main thread runs raised events' handlers, one at a time, until the token is cancelled.
        public static void RunMainLoop(UIApplication application, CancellationToken token)
        {
            try
            {
                foreach (var e in raised.GetConsumingEnumerable(token))
                {
                    Interlocked.Exchange(ref e.pending, 0);
                    e.handler.Execute(application);
                }
            }
            catch (OperationCanceledException) { }
        }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Nothing, Element, PointOnElement, Edge, Face, LinkedElement }

    public partial interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    public partial class Selection
    {
        readonly Document document;
        internal Selection(Document document) { this.document = document; }

        // Host part (not Revit API): the references the user will pick next, in order; none left means the user presses Escape.
        public Queue<Reference> HostPicks { get; } = new Queue<Reference>();


        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            while (HostPicks.Count > 0)
            {
                var r = HostPicks.Dequeue();
                var e = document.GetElement(r.ElementId);
                var allowed = selectionFilter == null ||
                    (objectType == ObjectType.Element ? selectionFilter.AllowElement(e) : selectionFilter.AllowElement(e) && selectionFilter.AllowReference(r, r.GlobalPoint));
                if (allowed) return r;
            }
            throw new Exceptions.OperationCanceledException("The pick was cancelled.");
        }
    }
}
