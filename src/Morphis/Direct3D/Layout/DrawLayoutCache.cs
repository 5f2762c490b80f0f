/*
 * Keeps the DrawLayout jigs currently shown, tracks the one last appended as active, and redraws
 * them when their designs change. Constructing a cache replaces the static Instance, so the newest
 * instance is the shared one. Removing or clearing disposes each affected layout.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using RalveZo.Morphis.Models.Arch;

namespace RalveZo.Morphis.Direct3D.Layout
{
    public class DrawLayoutCache : IEnumerable<DrawLayout>
    {
        private List<DrawLayout> drawLayoutlist = new List<DrawLayout>();

        public static DrawLayoutCache Instance { get; set; } = new DrawLayoutCache();

        public DrawLayout this[int index]
        {
            get => drawLayoutlist[index];
            // Assigning inserts at the index and shifts later layouts up, instead of replacing the
            // one there.
            set => drawLayoutlist.Insert(index, value);
        }

        public DrawLayout ActiveDrawing { get; set; }

        public DrawLayoutCache()
        {
            Instance = this;
        }

        internal void Append(DrawLayout drawLayout)
        {
            drawLayoutlist.Add(drawLayout);
            ActiveDrawing = drawLayout;
        }

        internal void RemoveActive()
        {
            Remove(ActiveDrawing);
        }

        internal void Remove(DrawLayout drawLayout)
        {
            if (drawLayout == null) return;

            drawLayoutlist.Remove(drawLayout);
            drawLayout.Dispose();
        }

        internal void ClearAll()
        {
            foreach (DrawLayout drawLayout in drawLayoutlist)
                drawLayout.Dispose();
            drawLayoutlist.Clear();
        }

        public void UpdateAllChachedDesigns()
        {
            foreach (DrawLayout drawLayout in drawLayoutlist)
            {
                // Each layout rebuilds its geometry, marks its server for a buffer rebuild and
                // refreshes the active view, so RenderScene picks up the change.
                drawLayout.DrawJig(false);
                drawLayout.DrawingServer.NeedsRefresh = true;
                drawLayout.HostApplication.ActiveUIDocument.RefreshActiveView();
            }

            // Metrics are then updated once, for all layouts' space surfaces together.
            DrawLayout.UpdateUiMetrics(drawLayoutlist.Select(x => x.SpaceSurface).ToList());
        }

        public void UpdateActiveDesign()
        {
            if (ActiveDrawing == null)
                return;

            ActiveDrawing.DrawJig(false);
            ActiveDrawing.HostApplication.ActiveUIDocument.RefreshActiveView();
            DrawLayout.UpdateUiMetrics(ActiveDrawing.SpaceSurface);
        }

        public DrawLayout GetDrawCacheFromSpaceSurface(SpaceSurface spaceSurf)
        {
            if (spaceSurf == null)
                return null;

            try
            {

                // Matches on the Revit input element id; the first match wins, and no match gives
                // null.
                return drawLayoutlist.FirstOrDefault(x => x.SpaceSurface.RevitInputElementId == spaceSurf.RevitInputElementId);
            }
            catch (System.Exception exception)
            {
                Debug.WriteLine("Morphis: GetDrawCacheFromSpaceSurface, rvt doc and app might be out of sync: " + exception.Message);
                return null;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public IEnumerator<DrawLayout> GetEnumerator()
        {
            return drawLayoutlist.GetEnumerator();
        }
    }
}
