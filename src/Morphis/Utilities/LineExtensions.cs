using System.Collections.Generic;
using System.Linq;
using Elements.Geometry;
using RalveZo.Morphis.Utilities.Geometry;

namespace RalveZo.Morphis.Utilities
{
    /// <summary>
    /// Line and loop helpers of the layout generation, in plan (X and Y).
    /// </summary>
    public static class LineExtensions
    {
        /// <summary>
        /// Copies of the line moved 1, 2 .. count times the spacing along the direction.
        /// </summary>
        public static List<Line> Array(this Line line, Vector3 direction, double spacing, int count)
        {
            var copies = new List<Line>();
            for (var i = 1; i <= count; i++)
                copies.Add(line.Translate(direction, spacing * i));
            return copies;
        }

        public static Line Translate(this Line line, Vector3 direction, double distance)
        {
            var move = direction.Unitized() * distance;
            return new Line(line.Start + move, line.End + move);
        }

        public static Vector3 FindDirection(this Vector3 from, Vector3 to)
        {
            return (to - from).Unitized();
        }

        /// <summary>
        /// Where the other line crosses this segment in plan (segment ends included), taking the
        /// other line as endless when otherIsInfinite; null when they are parallel or miss.
        /// </summary>
        public static Vector3? FindIntersectionsWithLine(this Line segment, Line other, bool otherIsInfinite)
        {
            Vector3 d1 = segment.End - segment.Start, d2 = other.End - other.Start, r = other.Start - segment.Start;
            var denominator = d1.X * d2.Y - d1.Y * d2.X;
            if (System.Math.Abs(denominator) < 1e-12) return null;

            var t = (r.X * d2.Y - r.Y * d2.X) / denominator;
            var s = (r.X * d1.Y - r.Y * d1.X) / denominator;
            const double tolerance = 1e-9;
            if (t < -tolerance || t > 1 + tolerance) return null;
            if (!otherIsInfinite && (s < -tolerance || s > 1 + tolerance)) return null;

            return segment.PointAt(System.Math.Min(1, System.Math.Max(0, t)));
        }

        /// <summary>
        /// Joins the lines of a closed, ordered loop end to start: each line is trimmed or
        /// extended to where it meets the next, and a gap between parallel neighbours gets a
        /// connecting line. The given lines are left unchanged.
        /// </summary>
        public static List<Line> ConnectEndpointsOfOrderedLinesInList(this List<Line> lines)
        {
            var starts = lines.Select(l => l.Start).ToArray();
            var ends = lines.Select(l => l.End).ToArray();
            var bridged = new bool[lines.Count];
            for (var i = 0; i < lines.Count && lines.Count > 1; i++)
            {
                var next = (i + 1) % lines.Count;
                if (lines[i].Intersects(lines[next], out var corner, true))
                {
                    ends[i] = corner;
                    starts[next] = corner;
                }
                else
                    bridged[i] = true;
            }

            var connected = new List<Line>();
            for (var i = 0; i < lines.Count; i++)
            {
                connected.Add(new Line(starts[i], ends[i]));
                var nextStart = starts[(i + 1) % lines.Count];
                if (bridged[i] && !ends[i].IsAlmostEqualTo(nextStart))
                    connected.Add(new Line(ends[i], nextStart));
            }
            return connected;
        }

        /// <summary>
        /// Chains lines that share end points into closed loops, turning a line round where its
        /// end meets the chain. Lines that close no loop are left out.
        /// </summary>
        public static List<LineLoop> MakeLoopsFromDisconnectedLines(this List<Line> lines)
        {
            var unused = lines.Where(l => !l.Start.IsAlmostEqualTo(l.End)).ToList();
            var loops = new List<LineLoop>();
            while (unused.Any())
            {
                var loop = new LineLoop(unused[0]);
                unused.RemoveAt(0);
                while (loop.IsOpen())
                {
                    var next = unused.FirstOrDefault(l => l.Start.IsAlmostEqualTo(loop.End) || l.End.IsAlmostEqualTo(loop.End));
                    if (next == null) break;
                    unused.Remove(next);
                    loop.Add(next.Start.IsAlmostEqualTo(loop.End) ? next : next.Reversed());
                }

                if (!loop.IsOpen())
                    loops.Add(loop);
            }
            return loops;
        }
    }

    /// <summary>
    /// Orders points by how far they lie along a direction.
    /// </summary>
    public class SortInDirectionVector3 : IComparer<Vector3>
    {
        private readonly Vector3 direction;

        public SortInDirectionVector3(Vector3 direction)
        {
            this.direction = direction;
        }

        public int Compare(Vector3 x, Vector3 y)
        {
            return x.Dot(direction).CompareTo(y.Dot(direction));
        }
    }
}
