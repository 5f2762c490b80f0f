/*
 * Base for interactive drawing jigs that show temporary geometry in Revit through a DrawingServer
 * while reading mouse and keyboard input from a UserActivityHook. Construction registers the
 * server, so drawing starts at once. ResumeJig installs a live hook and wires it to the subclass's
 * OnMouseActivity and OnKeyPressActivity. PauseJig detaches and stops that hook while leaving the
 * server drawing, and StopJig or Dispose also unregisters the server. GetMousePoint and
 * ProcessIntersectWithCursor turn the cursor position into model coordinates and into hover state
 * for LineBasedDataModel objects.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using RalveZo.Morphis.Models.Abstract;
using RalveZo.Morphis.Models.Common;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RalveZo.Morphis.Direct3D.Core
{
    public abstract class DrawBase : IDisposable
    {
        public UIApplication HostApplication { get; set; }
        public DrawingServer DrawingServer { get; set; }
        public UserActivityHook UserActivityHook { get; set; }
        public string KeyboardInput { get; set; }
        public bool drawIsPaused { get; set; } = false;
        public bool isInEditMode { get; set; } = false;
        public abstract void DrawJig(bool usePredefinedInput = false);
        public abstract void EditJig();
        public abstract void OnKeyPressActivity(object sender, KeyPressEventArgs e);
        public abstract void OnMouseActivity(object sender, MouseEventArgs e);

        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();
        /// <summary>
        /// Window handle given at construction; RevitWindowIsActive compares the handle
        /// GetActiveWindow returns against it.
        /// </summary>
        private IntPtr RevitWindow;

        /// <summary>
        /// Registers the drawing server with Revit, so it draws until StopJig unregisters it. The
        /// hook is created without installing anything, so that ResumeJig can start a live one.
        /// </summary>
        protected DrawBase(UIApplication hostApplication, DrawingServer drawingServer, IntPtr revitWindow)
        {
            HostApplication = hostApplication;
            DrawingServer = drawingServer;
            RevitWindow = revitWindow;
            UserActivityHook = new UserActivityHook(false, false);
            new DrawingServerHost().RegisterServer(drawingServer);
        }

        /// <summary>
        /// Maps the screen cursor linearly onto the active view's zoom rectangle: each axis becomes
        /// a fraction of the view window, which scales the span between the two zoom corners. For
        /// example, with Left 100, Right 500 and the cursor at X 200, xfraction is 0.25; if the
        /// corners' X values run from 0 to 40, the point's X is 10. Z comes from the first corner
        /// only.
        /// </summary>
        protected XYZ GetMousePoint()
        {
            UIView uiview = GetActiveUiView(this.HostApplication.ActiveUIDocument);

            IList<XYZ> zoomCorners = uiview.GetZoomCorners();
            Autodesk.Revit.DB.Rectangle ar = uiview.GetWindowRectangle();
            System.Drawing.Point mousePosition = System.Windows.Forms.Cursor.Position;
            double xfraction = (double)(mousePosition.X - ar.Left)
            / (double)(ar.Right - ar.Left);
            // Measured from Bottom toward Top, so the fraction is 0 at the Bottom edge and 1 at
            // the Top edge, matching the first zoom corner at 0 and the second at 1.
            double yfraction = (double)(mousePosition.Y - ar.Bottom)
            / (double)(ar.Top - ar.Bottom);
            XYZ p = zoomCorners[0];
            XYZ q = zoomCorners[1] - p;
            XYZ point = p + xfraction * q.X * XYZ.BasisX + yfraction * q.Y * XYZ.BasisY;
            return point;
        }

        /// <summary>
        /// Highlights the object whose line is nearest the cursor, within a quarter inch on paper at
        /// the view's scale, and sets other highlighted objects back to none; selected ones stay.
        /// </summary>
        protected void ProcessIntersectWithCursor(Autodesk.Revit.DB.View view, List<LineBasedDataModel> drawableObjects)
        {
            XYZ mousePoint = GetMousePoint();
            // With a view scale of 96 the starting tolerance is 2.0 model units. It then shrinks
            // to each accepted distance, so the loop ends holding the closest line, and on an
            // exact tie the later object wins.
            double tolerance = view.Scale / 48.0;
            LineBasedDataModel nearest = null;
            foreach (var drawableObject in drawableObjects)
            {
                // The cursor takes the line's start elevation, so a difference in height between
                // the view and the line does not add to the distance.
                var cursor = new Elements.Geometry.Vector3(mousePoint.X, mousePoint.Y, drawableObject.Line.Start.Z);
                double distance = cursor.DistanceTo(cursor.ClosestPointOn(drawableObject.Line));
                if (distance <= tolerance)
                {
                    tolerance = distance;
                    nearest = drawableObject;
                }
            }

            // Selected objects are left as they are and only a highlight can be cleared, so with
            // no object in range every highlight goes back to none.
            foreach (var drawableObject in drawableObjects)
            {
                if (drawableObject == nearest && drawableObject.UiState != DataModelUiState.selected)
                    drawableObject.UiState = DataModelUiState.highlighted;
                else if (drawableObject != nearest && drawableObject.UiState == DataModelUiState.highlighted)
                    drawableObject.UiState = DataModelUiState.none;
            }
        }

        /// <summary>
        /// Finds the open UIView that shows the document's active view; returns null when none
        /// matches.
        /// </summary>
        private UIView GetActiveUiView(UIDocument uidoc)
        {
            Autodesk.Revit.DB.View view = uidoc.Document.ActiveView;
            IList<UIView> openUiViews = uidoc.GetOpenUIViews();
            UIView uiview = null;
            foreach (UIView u in openUiViews)
            {
                if (u.ViewId.Equals(view.Id))
                {
                    uiview = u;
                    break;
                }
            }
            return uiview;
        }

        public virtual void Dispose()
        {
            StopJig();
        }

        /// <summary>
        /// Unsubscribes the handlers before stopping the hook, then unregisters the server so its
        /// geometry leaves the views; with no server it stops after the hook.
        /// </summary>
        public virtual void StopJig()
        {
            if (UserActivityHook != null)
            {
                UserActivityHook.OnMouseActivity -= OnMouseActivity;
                UserActivityHook.KeyPress -= OnKeyPressActivity;
                UserActivityHook.Stop();
            }

            if (DrawingServer == null) return;

            var drawingServeHost = new DrawingServerHost();
            drawingServeHost.UnRegisterServer(this.DrawingServer);
        }

        /// <summary>
        /// Same hook teardown as StopJig, but the server stays registered, so the drawn geometry
        /// stays visible while input is ignored.
        /// </summary>
        public virtual void PauseJig()
        {
            if (UserActivityHook != null)
            {
                UserActivityHook.OnMouseActivity -= OnMouseActivity;
                UserActivityHook.KeyPress -= OnKeyPressActivity;
                UserActivityHook.Stop();
            }
        }

        public virtual void ResumeJig()
        {
            if (UserActivityHook != null)
            {
                // A new hook created with true, true replaces the current one. The check above
                // passes only while a hook exists, which the constructor's inactive hook ensures
                // for the first resume.
                UserActivityHook = new UserActivityHook(true, true);
                UserActivityHook.OnMouseActivity += new MouseEventHandler(OnMouseActivity);
                UserActivityHook.KeyPress += new KeyPressEventHandler(OnKeyPressActivity);
            }
        }

        /// <summary>
        /// True only when the calling thread's active window handle is the one given at
        /// construction.
        /// </summary>
        public bool RevitWindowIsActive()
        {
            IntPtr winPtr = DrawBase.GetActiveWindow();
            if (RevitWindow != winPtr)
                return false;

            return true;
        }
    }
}
