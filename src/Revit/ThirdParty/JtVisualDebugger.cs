using Autodesk.Revit.DB;

namespace ThirdParty.Revit
{
    public static class JtVisualDebugger
    {
        /// <summary>
        /// Draws a model line from p to q on a sketch plane through both points; needs an open
        /// transaction.
        /// </summary>
        public static ModelCurve CreateModelLine(Document doc, XYZ p, XYZ q)
        {
            var line = Line.CreateBound(p, q);
            var v = q - p;
            // The plane holds the line and its horizontal perpendicular, so a horizontal line
            // lies on a level plane; a vertical line gets a plane facing X.
            var normal = JtUtil.IsVertical(v.Normalize())
                ? XYZ.BasisX
                : v.CrossProduct(v.CrossProduct(XYZ.BasisZ)).Normalize();
            var sketchPlane = SketchPlane.Create(doc, Plane.CreateByNormalAndOrigin(normal, p));
            return doc.Create.NewModelCurve(line, sketchPlane);
        }
    }
}
