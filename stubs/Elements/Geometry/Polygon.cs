// Stand-in for the Elements geometry library: a closed planar polygon through its vertices.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elements.Geometry
{
    public class Polygon
    {
        public IList<Vector3> Vertices { get; }

        public Polygon(IList<Vector3> vertices)
        {
            Vertices = vertices.ToList();
        }

        /// <summary>The closing segments, the last one from the last vertex back to the first.</summary>
        public Line[] Segments() => Vertices.Select((v, i) => new Line(v, Vertices[(i + 1) % Vertices.Count])).ToArray();

        /// <summary>Normal by Newell's method, its length twice the area; it points to where the vertices run counter-clockwise.</summary>
        internal Vector3 AreaNormal()
        {
            var normal = new Vector3();
            for (var i = 1; i + 1 < Vertices.Count; i++)
                normal += (Vertices[i] - Vertices[0]).Cross(Vertices[i + 1] - Vertices[0]);
            return normal;
        }

        /// <summary>The area centroid (the vertex average when the polygon has no area).</summary>
        public Vector3 Centroid()
        {
            var normal = AreaNormal().Unitized();
            var sum = new Vector3();
            var weight = 0.0;
            for (var i = 1; i + 1 < Vertices.Count; i++)
            {
                var w = (Vertices[i] - Vertices[0]).Cross(Vertices[i + 1] - Vertices[0]).Dot(normal);
                sum += (Vertices[0] + Vertices[i] + Vertices[i + 1]) * (w / 3);
                weight += w;
            }
            if (Math.Abs(weight) > Vector3.EPSILON * Vector3.EPSILON)
                return sum / weight;
            return Vertices.Aggregate(new Vector3(), (a, v) => a + v) / Vertices.Count;
        }

        /// <summary>Whether the point lies strictly inside, seen along the polygon's normal; a point on the boundary is not contained.</summary>
        public bool Contains(Vector3 point)
        {
            var axis = DroppedAxis();
            var p = To2D(point, axis);
            var pts = Vertices.Select(v => To2D(v, axis)).ToList();
            var inside = false;
            for (int i = 0, j = pts.Count - 1; i < pts.Count; j = i++)
            {
                if (DistanceToSegment(p, pts[j], pts[i]) <= Vector3.EPSILON)
                    return false;
                if ((pts[i].y > p.y) != (pts[j].y > p.y)
                    && p.x < pts[j].x + (p.y - pts[j].y) * (pts[i].x - pts[j].x) / (pts[i].y - pts[j].y))
                    inside = !inside;
            }
            return inside;
        }

        /// <summary>Whether the other polygon lies strictly inside: all its vertices inside and no edges crossing or touching.</summary>
        public bool Contains(Polygon polygon)
        {
            if (!polygon.Vertices.All(Contains))
                return false;
            var axis = DroppedAxis();
            foreach (var a in Segments())
            foreach (var b in polygon.Segments())
            {
                double o1 = Orient(To2D(b.Start, axis), To2D(b.End, axis), To2D(a.Start, axis)), o2 = Orient(To2D(b.Start, axis), To2D(b.End, axis), To2D(a.End, axis));
                double o3 = Orient(To2D(a.Start, axis), To2D(a.End, axis), To2D(b.Start, axis)), o4 = Orient(To2D(a.Start, axis), To2D(a.End, axis), To2D(b.End, axis));
                if ((o1 * o2 < 0 && o3 * o4 <= 0) || (o1 * o2 <= 0 && o3 * o4 < 0))
                    return false;
            }
            return true;
        }

        /// <summary>Moves every vertex by the transform, in place.</summary>
        public void Transform(Transform transform)
        {
            for (var i = 0; i < Vertices.Count; i++)
                Vertices[i] = transform.OfPoint(Vertices[i]);
        }

        /// <summary>The smallest rectangle in plan, at the first point's elevation, with sides along the axis and across it, around the points;
        /// each side is at least minSideSize. The vertices run counter-clockwise seen from above.</summary>
        public static Polygon FromAlignedBoundingBox2d(IEnumerable<Vector3> points, Vector3 axis, double minSideSize = 0.1)
        {
            var list = points.ToList();
            var u = new Vector3(axis.X, axis.Y, 0).Unitized();
            var v = Vector3.ZAxis.Cross(u);
            double uMin = list.Min(p => p.Dot(u)), uMax = list.Max(p => p.Dot(u));
            double vMin = list.Min(p => p.Dot(v)), vMax = list.Max(p => p.Dot(v));
            Widen(ref uMin, ref uMax, minSideSize);
            Widen(ref vMin, ref vMax, minSideSize);
            var z = new Vector3(0, 0, list[0].Z);
            return new Polygon(new List<Vector3>
            {
                u * uMin + v * vMin + z, u * uMax + v * vMin + z, u * uMax + v * vMax + z, u * uMin + v * vMax + z
            });
        }

        private static void Widen(ref double min, ref double max, double minSize)
        {
            var grow = (minSize - (max - min)) / 2;
            if (grow <= 0)
                return;
            min -= grow;
            max += grow;
        }

        /// <summary>The axis along which the polygon is seen flat: the largest component of its normal (Z when it has none).</summary>
        internal int DroppedAxis()
        {
            var n = AreaNormal();
            double x = Math.Abs(n.X), y = Math.Abs(n.Y), z = Math.Abs(n.Z);
            return z >= x && z >= y ? 2 : x >= y ? 0 : 1;
        }

        internal static (double x, double y) To2D(Vector3 v, int droppedAxis) =>
            droppedAxis == 2 ? (v.X, v.Y) : droppedAxis == 0 ? (v.Y, v.Z) : (v.Z, v.X);

        internal static double Orient((double x, double y) a, (double x, double y) b, (double x, double y) c) =>
            (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);

        private static double DistanceToSegment((double x, double y) p, (double x, double y) a, (double x, double y) b)
        {
            double dx = b.x - a.x, dy = b.y - a.y, lengthSquared = dx * dx + dy * dy;
            var t = lengthSquared == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.x - a.x) * dx + (p.y - a.y) * dy) / lengthSquared));
            double ex = a.x + t * dx - p.x, ey = a.y + t * dy - p.y;
            return Math.Sqrt(ex * ex + ey * ey);
        }
    }
}
