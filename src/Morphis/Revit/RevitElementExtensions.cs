using System;
using Autodesk.Revit.DB;

namespace RalveZo.Morphis.Revit
{
    /// <summary>
    /// Reads and turns the Revit elements the layout picks and bakes.
    /// </summary>
    public static class RevitElementExtensions
    {
        public static Curve GetCurve(this CurveElement curveElement)
        {
            return curveElement.GeometryCurve;
        }

        /// <summary>
        /// The direction the filled region's view looks in.
        /// </summary>
        public static XYZ GetViewDirectionForOwnerView(this FilledRegion filledRegion)
        {
            return ((View)filledRegion.Document.GetElement(filledRegion.OwnerViewId)).ViewDirection;
        }

        /// <summary>
        /// Turns the instance about the vertical through its location so that its hand (local X)
        /// runs along the direction.
        /// </summary>
        public static void RotateFamily(this FamilyInstance familyInstance, XYZ direction)
        {
            RotateInPlan(familyInstance, familyInstance.HandOrientation, direction);
        }

        /// <summary>
        /// Turns the group about the vertical through its location so that its X runs along the
        /// direction, taking the group's current turn from its location.
        /// </summary>
        public static void RotateGroup(this Group group, XYZ direction)
        {
            var location = (LocationPoint)group.Location;
            var current = new XYZ(Math.Cos(location.Rotation), Math.Sin(location.Rotation), 0);
            RotateInPlan(group, current, direction);
        }

        private static void RotateInPlan(Element element, XYZ current, XYZ direction)
        {
            var angle = Math.Atan2(direction.Y, direction.X) - Math.Atan2(current.Y, current.X);
            if (Math.Abs(angle) < 1e-9) return;

            var origin = ((LocationPoint)element.Location).Point;
            var axis = Line.CreateBound(origin, origin + XYZ.BasisZ);
            ElementTransformUtils.RotateElement(element.Document, element.Id, axis, angle);
        }
    }
}
