using Autodesk.Revit.DB;

namespace ThirdParty.Revit
{
    public static class PlaneExtensions
    {
        /// <summary>
        /// The foot of the perpendicular from the point to the plane.
        /// </summary>
        public static XYZ ProjectOnto(this Plane plane, XYZ p)
        {
            var normal = plane.Normal.Normalize();
            return p - normal * normal.DotProduct(p - plane.Origin);
        }
    }
}
