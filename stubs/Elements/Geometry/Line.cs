// Stand-in for the Elements geometry library: a straight line segment from Start to End.
using System;

namespace Elements.Geometry
{
    public class Line
    {
        public Vector3 Start { get; set; }
        public Vector3 End { get; set; }

        public Line(Vector3 start, Vector3 end)
        {
            Start = start;
            End = end;
        }

        public double Length() => Start.DistanceTo(End);

        public Vector3 Direction() => (End - Start).Unitized();

        /// <summary>The point at a normalized parameter: 0 is Start, 1 is End.</summary>
        public Vector3 PointAt(double u) => Start + (End - Start) * u;

        /// <summary>The normalized parameter of the point projected onto the infinite line (below 0 or above 1 outside the segment).</summary>
        public double GetParameterAt(Vector3 point)
        {
            var d = End - Start;
            var lengthSquared = d.Dot(d);
            return lengthSquared == 0 ? 0 : (point - Start).Dot(d) / lengthSquared;
        }

        /// <summary>A copy moved sideways by distance, towards Direction x Z (its right in plan), or the other way when flip.</summary>
        public Line Offset(double distance, bool flip)
        {
            var side = Direction().Cross(Vector3.ZAxis).Unitized();
            if (flip)
                side = side.Negate();
            return new Line(Start + side * distance, End + side * distance);
        }

        public Line Reversed() => new Line(End, Start);

        /// <summary>Intersects two lines; with infinite the lines are taken as endless, otherwise the point must lie on both segments (ends only with includeEnds). Parallel or skew lines give false.</summary>
        public bool Intersects(Line line, out Vector3 result, bool infinite = false, bool includeEnds = false)
        {
            result = default;
            Vector3 d1 = End - Start, d2 = line.End - line.Start, r = Start - line.Start;
            double a = d1.Dot(d1), b = d1.Dot(d2), c = d2.Dot(d2), d = d1.Dot(r), e = d2.Dot(r);
            var denominator = a * c - b * b;
            if (denominator <= Vector3.EPSILON * Vector3.EPSILON * a * c || a == 0 || c == 0)
                return false;
            var p = PointAt((b * e - c * d) / denominator);
            if (!p.IsAlmostEqualTo(line.PointAt((a * e - b * d) / denominator)))
                return false;
            result = p;
            return infinite || (PointOnLine(p, includeEnds) && line.PointOnLine(p, includeEnds));
        }

        /// <summary>Whether the point lies on the segment; a point at either end counts only with includeEnds.</summary>
        public bool PointOnLine(Vector3 point, bool includeEnds = false, double tolerance = Vector3.EPSILON)
        {
            if (point.IsAlmostEqualTo(Start, tolerance) || point.IsAlmostEqualTo(End, tolerance))
                return includeEnds;
            return point.DistanceTo(point.ClosestPointOn(this)) <= tolerance;
        }

        public bool TryGetOverlap(Line line, out Line overlap) => TryGetOverlap(line, Vector3.EPSILON, out overlap);

        /// <summary>For collinear lines, the shared part of positive length, running along this line.</summary>
        public bool TryGetOverlap(Line line, double tolerance, out Line overlap)
        {
            overlap = null;
            var length = Length();
            if (length <= tolerance)
                return false;
            var dir = Direction();
            double t0 = (line.Start - Start).Dot(dir), t1 = (line.End - Start).Dot(dir);
            if ((Start + dir * t0).DistanceTo(line.Start) > tolerance || (Start + dir * t1).DistanceTo(line.End) > tolerance)
                return false;
            double low = Math.Max(0, Math.Min(t0, t1)), high = Math.Min(length, Math.Max(t0, t1));
            if (high - low <= tolerance)
                return false;
            overlap = new Line(Start + dir * low, Start + dir * high);
            return true;
        }

        public override bool Equals(object obj) => obj is Line l && Start.Equals(l.Start) && End.Equals(l.End);
        public override int GetHashCode() => Start.GetHashCode() * 31 + End.GetHashCode();
    }
}
