using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace RalveZo.Revit.Geometry
{
    public static class CurveUtil
    {
        /// <summary>
        /// Expects the curves in loop order; consecutive lines running the same way are merged
        /// into one (the last with the first too), other curves are kept as they are.
        /// </summary>
        public static CurveLoop JoinAdjacentLinesInCurves(IList<Curve> curves)
        {
            var joined = new List<Curve>();
            foreach (var curve in curves)
            {
                if (joined.Count > 0 && curve is Line line && joined[joined.Count - 1] is Line previous &&
                    LineUtil.CompareLinesAndJoin(line, previous, out var merged))
                    joined[joined.Count - 1] = merged;
                else
                    joined.Add(curve);
            }

            if (joined.Count > 2 && joined[0] is Line first && joined[joined.Count - 1] is Line last &&
                LineUtil.CompareLinesAndJoin(first, last, out var wrapped))
            {
                joined.RemoveAt(joined.Count - 1);
                joined[0] = wrapped;
            }

            return CurveLoop.Create(joined);
        }

        /// <summary>
        /// The axis-aligned rectangle with the two points as opposite corners, at the first
        /// point's Z; counterclockwise when the first point is the lower left one.
        /// </summary>
        public static CurveLoop CreateRectangleCurveLoopByCornerPoints(XYZ corner01, XYZ corner02)
        {
            var z = corner01.Z;
            var p0 = new XYZ(corner01.X, corner01.Y, z);
            var p1 = new XYZ(corner02.X, corner01.Y, z);
            var p2 = new XYZ(corner02.X, corner02.Y, z);
            var p3 = new XYZ(corner01.X, corner02.Y, z);
            return CurveLoop.Create(new List<Curve>
            {
                Line.CreateBound(p0, p1), Line.CreateBound(p1, p2), Line.CreateBound(p2, p3), Line.CreateBound(p3, p0)
            });
        }

        /// <summary>
        /// Chains unordered curves end to end from the first one, reversing those that point the
        /// wrong way, until the chain is back at its start. A curve lying on one already chained
        /// (the same edge twice) is left out. Null when there are no curves or the chain breaks.
        /// </summary>
        public static CurveLoop OrderCurvesIntoContinuousCurveLoop(IList<Curve> curves)
        {
            if (curves == null || curves.Count == 0) return null;

            var left = curves.ToList();
            var ordered = new List<Curve> {left[0]};
            left.RemoveAt(0);
            var start = ordered[0].GetEndPoint(0);
            var end = ordered[0].GetEndPoint(1);

            while (!end.IsAlmostEqualTo(start))
            {
                var next = left.FirstOrDefault(c =>
                    (c.GetEndPoint(0).IsAlmostEqualTo(end) || c.GetEndPoint(1).IsAlmostEqualTo(end)) &&
                    !ordered.Any(o => SameEnds(o, c)));
                if (next == null) return null;

                left.Remove(next);
                if (!next.GetEndPoint(0).IsAlmostEqualTo(end)) next = next.CreateReversed();
                ordered.Add(next);
                end = next.GetEndPoint(1);
            }

            return CurveLoop.Create(ordered);
        }

        private static bool SameEnds(Curve a, Curve b)
        {
            var a0 = a.GetEndPoint(0);
            var a1 = a.GetEndPoint(1);
            var b0 = b.GetEndPoint(0);
            var b1 = b.GetEndPoint(1);
            return (a0.IsAlmostEqualTo(b0) && a1.IsAlmostEqualTo(b1)) ||
                   (a0.IsAlmostEqualTo(b1) && a1.IsAlmostEqualTo(b0));
        }
    }
}
