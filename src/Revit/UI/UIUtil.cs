using System;
using System.Linq;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RalveZo.Revit.UI
{
    public static class UIUtil
    {
        public static void ShowRevitDialogMessage(string title, string message)
        {
            TaskDialog.Show(title, message);
        }

        public static void ShowRevitDialogExceptionError(Exception ex)
        {
            TaskDialog.Show("Error", ex.Message + Environment.NewLine + ex.StackTrace);
        }

        /// <summary>
        /// Tells the user that the value could not be written to the parameter. The parameter
        /// keeps its old value, so the answer, which Extensions.Set returns, is false.
        /// </summary>
        public static bool ShowRevitParameterError(Parameter p, object value)
        {
            TaskDialog.Show("Error - Parameter",
                "Cannot set parameter " + p.Definition.Name + " (" + p.StorageType + ") to " +
                (value ?? "null") + ".");
            return false;
        }

        /// <summary>
        /// The screen cursor mapped onto the active view: its place in the view's window gives
        /// the same place between the view's zoom corners, with Z set to the elevation.
        /// </summary>
        public static XYZ CursorLocationAsXYZ(this UIDocument uidoc, double elevation = 0)
        {
            var view = uidoc.ActiveView;
            var uiView = uidoc.GetOpenUIViews().First(v => v.ViewId == view.Id);
            var rect = uiView.GetWindowRectangle();
            var corners = uiView.GetZoomCorners();
            GetCursorPos(out var cursor);

            // Fractions across and up the window, from its bottom left corner (screen Y grows
            // downwards).
            var across = (double) (cursor.X - rect.Left) / (rect.Right - rect.Left);
            var up = (double) (rect.Bottom - cursor.Y) / (rect.Bottom - rect.Top);

            var diagonal = corners[1] - corners[0];
            var point = corners[0]
                        + view.RightDirection * (across * diagonal.DotProduct(view.RightDirection))
                        + view.UpDirection * (up * diagonal.DotProduct(view.UpDirection));
            return new XYZ(point.X, point.Y, elevation);
        }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out ScreenPoint point);

        [StructLayout(LayoutKind.Sequential)]
        private struct ScreenPoint
        {
            public int X;
            public int Y;
        }
    }
}
