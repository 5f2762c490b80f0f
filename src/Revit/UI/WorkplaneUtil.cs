/*
 * Sets the active view's work plane from a reference, an existing sketch plane or a geometric
 * plane. Each overload opens its own transaction only when the document is not already modifiable,
 * then regenerates so the new plane takes effect before returning.
 */
using Autodesk.Revit.DB;

namespace RalveZo.Revit.UI
{
    public static class WorkplaneUtil
    {
        public static void SetActiveWorkPlane(Document doc, Reference plane)
        {
            using (var tx = new Transaction(doc))
            {
                // Inside a caller's open transaction the change joins that transaction and nothing
                // is committed here.
                if (!doc.IsModifiable)
                {
                    tx.Start("Set Workplane");
                }
                // Creates a new SketchPlane element on each call rather than reusing one.
                var sk = SketchPlane.Create(doc, plane);
                doc.ActiveView.SketchPlane = sk;
                doc.Regenerate();

                if (tx.HasStarted())
                {
                    tx.Commit();
                }
            }
        }

        public static void SetActiveWorkPlane(Document doc, SketchPlane sp)
        {
            using (var tx = new Transaction(doc))
            {
                if (!doc.IsModifiable)
                {
                    tx.Start("Set Workplane");
                }
                // Assigns the given sketch plane as is, so it must belong to doc.
                doc.ActiveView.SketchPlane = sp;
                doc.Regenerate();

                if (tx.HasStarted())
                {
                    tx.Commit();
                }
            }
        }

        public static void SetActiveWorkPlane(Document doc, Plane plane)
        {
            using (var tx = new Transaction(doc))
            {
                if (!doc.IsModifiable)
                {
                    tx.Start("Set Workplane");
                }
                // Creates a new SketchPlane element from the plane's geometry on each call.
                var sk = SketchPlane.Create(doc, plane);
                doc.ActiveView.SketchPlane = sk;
                doc.Regenerate();

                if (tx.HasStarted())
                {
                    tx.Commit();
                }
            }
        }


    }
}
