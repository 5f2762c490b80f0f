// Stand-in for the Revit members the DirectContext3D drawing needs beyond the rest of the stand-in: a view's display style, and view refreshes that redraw through the active servers.
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.DirectContext3D;

namespace Autodesk.Revit.DB
{
    public partial class View
    {
        public DisplayStyle DisplayStyle { get; set; } = DisplayStyle.Shading;
    }
}

namespace Autodesk.Revit.UI
{
    public partial class UIDocument
    {
        public void RefreshActiveView()
        {
            if (ActiveView != null)
                DrawContext.RenderView(ActiveView, ActiveView.DisplayStyle);
        }

        public void UpdateAllOpenViews()
        {
            foreach (UIView uiView in GetOpenUIViews())
            {
                var view = (View)Document.GetElement(uiView.ViewId);
                DrawContext.RenderView(view, view.DisplayStyle);
            }
        }
    }
}
