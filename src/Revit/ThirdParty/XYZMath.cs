using Autodesk.Revit.DB;

namespace ThirdParty.Revit
{
    /// <summary>
    /// Point and direction helpers; the right, up and view directions form a right-handed frame
    /// (right x up = view), as a section box transform needs.
    /// </summary>
    public static class XYZMath
    {
        public static double FindDistance(XYZ first, XYZ second)
        {
            return first.DistanceTo(second);
        }

        public static XYZ FindMidPoint(this XYZ first, XYZ second)
        {
            return (first + second) * 0.5;
        }

        /// <summary>
        /// Unit vector pointing from the first point to the second.
        /// </summary>
        public static XYZ FindDirection(XYZ from, XYZ to)
        {
            return (to - from).Normalize();
        }

        /// <summary>
        /// The global Z axis made perpendicular to the view direction; a vertical view direction
        /// looks up or down, so the Y axis is up then.
        /// </summary>
        public static XYZ FindUpDirection(XYZ viewDirection)
        {
            var view = viewDirection.Normalize();
            if (JtUtil.IsVertical(view)) return XYZ.BasisY;
            return (XYZ.BasisZ - view * XYZ.BasisZ.DotProduct(view)).Normalize();
        }

        public static XYZ FindRightDirection(XYZ viewDirection)
        {
            var view = viewDirection.Normalize();
            return FindUpDirection(view).CrossProduct(view).Normalize();
        }
    }
}
