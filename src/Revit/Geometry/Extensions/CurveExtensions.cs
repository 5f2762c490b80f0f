/*
 * Extension methods giving a Revit curve's unit tangent at its normalized start or end, taken from
 * BasisX (the first derivative) of ComputeDerivatives, and its point at normalized parameter 0.5.
 */
using Autodesk.Revit.DB;

namespace RalveZo.Revit.Geometry.Extensions
{
    public static class CurveExtensions
    {
        public static XYZ Direction(this Curve c, out XYZ endDirection)
        {
            var res = Direction(c);
            // Normalized parameter 1 is the curve's end, so endDirection gets the end tangent and
            // the start tangent is returned.
            endDirection = c.ComputeDerivatives(1, true).BasisX.Normalize();
            return res;
        }

        public static XYZ Direction(this Curve c)
        {
            return c.ComputeDerivatives(0, true).BasisX.Normalize(); 
        }

        public static XYZ Direction(this Line l)
        {
            return l.ComputeDerivatives(0, true).BasisX.Normalize();
        }

        public static XYZ Midpoint(this Curve c)
        {
            return c.Evaluate(0.5, true);
        }
    }
}
