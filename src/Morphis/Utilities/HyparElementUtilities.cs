using System.Collections.Generic;
using Elements.Geometry;

namespace RalveZo.Morphis.Utilities
{
    /// <summary>
    /// Plan geometry on the geometry library's lines and polygons for the layout generation.
    /// </summary>
    public static class HyparElementUtilities
    {
        /// <summary>
        /// The unit plan normal of the edge on the side where the polygon lies.
        /// </summary>
        public static Vector3 FindDirectionFromEdgeTowardsPolygonInterior(Line edge, Polygon polygon)
        {
            var left = Vector3.ZAxis.Cross(edge.Direction()).Unitized();
            var probe = edge.PointAt(0.5) + left * 0.01;
            return polygon.Contains(probe) ? left : left.Negate();
        }

        /// <summary>
        /// Trims or extends both lines to where they cross, so the first ends where the second
        /// starts; parallel lines come back unchanged. Returns the new first and second line.
        /// </summary>
        public static List<Line> ConnectTwoLines(Line first, Line second)
        {
            if (!first.Intersects(second, out var corner, true))
                return new List<Line> { first, second };

            return new List<Line> { new Line(first.Start, corner), new Line(corner, second.End) };
        }

        /// <summary>
        /// The rectangle on the edge from lower to upper, reaching depth along the offset
        /// direction.
        /// </summary>
        public static Polygon MakeRectangleFromEdgePointsAndOffset(Vector3 lower, Vector3 upper, Vector3 offsetDirection, double depth)
        {
            var offset = offsetDirection.Unitized() * depth;
            return new Polygon(new List<Vector3> { lower, upper, upper + offset, lower + offset });
        }
    }
}
