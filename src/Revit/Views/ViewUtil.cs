using System;
using System.Linq;
using Autodesk.Revit.DB;

namespace RalveZo.Revit.Views
{
    public static class ViewUtil
    {
        /// <summary>
        /// The angle in radians, from the X axis in plan, of the loop's longest straight edge:
        /// rotating a view by it shows that edge level. An edge running along -X gives about
        /// 180 degrees (pi).
        /// </summary>
        public static double FindAngleToRotate(CurveLoop loop)
        {
            var longest = loop.OfType<Line>().OrderByDescending(l => l.Length).FirstOrDefault();
            if (longest == null) return 0;

            // Kept in (-pi, pi], so an edge along -X gives pi rather than -pi.
            var direction = longest.Direction;
            var angle = Math.Atan2(direction.Y, direction.X);
            return angle <= -Math.PI + 1e-9 ? angle + 2 * Math.PI : angle;
        }

        /// <summary>
        /// Turns the view's crop region about a vertical axis through its centre by the angle in
        /// radians, counterclockwise in plan. Needs an open transaction.
        /// </summary>
        public static void RotateView(View view, double angle)
        {
            var doc = view.Document;
            view.CropBoxActive = true;

            var cropBox = view.CropBox;
            var center = cropBox.Transform.OfPoint((cropBox.Min + cropBox.Max) * 0.5);
            var axis = Line.CreateBound(center, center + XYZ.BasisZ);

            // The crop region is an element of the Viewers category that depends on its view.
            var cropRegionId = view.GetDependentElements(new ElementCategoryFilter(BuiltInCategory.OST_Viewers)).First();
            ElementTransformUtils.RotateElement(doc, cropRegionId, axis, angle);
        }

        /// <summary>
        /// The first view family type of the family that makes views of the given type; an
        /// invalid id when the document has none.
        /// </summary>
        public static ElementId GetViewTypeIdByType(Document doc, ViewType viewType)
        {
            ViewFamily family;
            switch (viewType)
            {
                case ViewType.FloorPlan: family = ViewFamily.FloorPlan; break;
                case ViewType.CeilingPlan: family = ViewFamily.CeilingPlan; break;
                case ViewType.EngineeringPlan: family = ViewFamily.StructuralPlan; break;
                case ViewType.AreaPlan: family = ViewFamily.AreaPlan; break;
                case ViewType.Elevation: family = ViewFamily.Elevation; break;
                case ViewType.Section: family = ViewFamily.Section; break;
                case ViewType.Detail: family = ViewFamily.Detail; break;
                case ViewType.DraftingView: family = ViewFamily.Drafting; break;
                case ViewType.ThreeD: family = ViewFamily.ThreeDimensional; break;
                default: return ElementId.InvalidElementId;
            }

            var viewFamilyType = new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType))
                .Cast<ViewFamilyType>().FirstOrDefault(t => t.ViewFamily == family);
            return viewFamilyType?.Id ?? ElementId.InvalidElementId;
        }
    }
}
