/*
 * Builds a 2D convex hull in the XY plane with a Graham scan: points are deduplicated, sorted by
 * angle around the lowest point, then swept once while a stack keeps only left turns.
 */
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace RalveZo.Common.Functions.Helpers
{
    public static class GiftWrapping
    {
        /// <summary>
        /// Convex hull of the points in the XY plane (Z is carried along), counterclockwise from the lowest point; collinear points are dropped.
        /// </summary>
        public static IList<Vector3> GrahamScanCompute(IList<Vector3> points)
        {
            var pts = points.Distinct().ToList();
            if (pts.Count < 3) return pts;

            // The lowest point, leftmost on ties, lies on the hull, so every other point has an
            // angle between 0 and pi from it.
            var pivot = pts.OrderBy(p => p.Y).ThenBy(p => p.X).First();
            var sorted = pts.Where(p => p != pivot)
                .OrderBy(p => System.Math.Atan2(p.Y - pivot.Y, p.X - pivot.X))
                .ThenBy(p => (p.X - pivot.X) * (p.X - pivot.X) + (p.Y - pivot.Y) * (p.Y - pivot.Y));

            var hull = new List<Vector3> { pivot };
            foreach (var p in sorted)
            {
                // A cross product of zero or less means a straight or clockwise step, so the last
                // point is popped; with pivot (0,0), (1,0) is dropped when (2,0) follows.
                while (hull.Count > 1 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= 0)
                    hull.RemoveAt(hull.Count - 1);
                hull.Add(p);
            }
            return hull;
        }

        /// <summary>
        /// The Z-component of (a - o) x (b - o), in double because System.Numerics vectors hold
        /// floats; it is positive when o, a, b turn counterclockwise.
        /// </summary>
        private static double Cross(Vector3 o, Vector3 a, Vector3 b) =>
            ((double)a.X - o.X) * ((double)b.Y - o.Y) - ((double)a.Y - o.Y) * ((double)b.X - o.X);
    }
}
