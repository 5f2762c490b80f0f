using Autodesk.Revit.DB;

namespace ThirdParty.Revit
{
    public static class JtUtil
    {
        private const double Tolerance = 1.0e-9;

        /// <summary>
        /// True when the vector has no horizontal part, e.g. the normal of a floor's top face.
        /// </summary>
        public static bool IsVertical(XYZ v)
        {
            return System.Math.Abs(v.X) < Tolerance && System.Math.Abs(v.Y) < Tolerance;
        }
    }
}
