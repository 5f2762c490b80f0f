/*
 * Static point and vector helpers on Revit XYZ: planar placement and 2D rotation, distances and
 * directions, near-membership tests, ordering two points by X then Y, formatting a point for a WPF
 * path, and stepping points or lines of fixed length from one point toward another. The
 * GrahamScanCompute overloads convert to Vector3 with the GeometryExtensions helpers, call
 * GiftWrapping.GrahamScanCompute and convert the result back. No method keeps state.
 */
using Autodesk.Revit.DB;
using RalveZo.Common.Functions.Helpers;
using RalveZo.Common.Math;
using RalveZo.Revit.Geometry.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace RalveZo.Revit.Geometry
{
    public static class XYZUtil
    {
        public static XYZ Point2Plane(Plane plane, double u, double v)
        {
            // Gives the point at plane coordinates (u, v), that is the origin plus u along XVec
            // and v along YVec.
            return plane.Origin + plane.XVec.Multiply(u) + plane.YVec.Multiply(v);

        }

        public static XYZ RotateUnitVector2D(this XYZ unitVector, double angle)
        {
            // The angle is in radians, and the rotation turns counter-clockwise about Z; for
            // example, (1,0,0) turned by π/2 gives about (0,1,0), and Z is kept as it is.
            double cs = System.Math.Cos(angle);
            double sn = System.Math.Sin(angle);

            double x = unitVector.X;
            double y = unitVector.Y;

            double px = x * cs - y * sn;
            double py = x * sn + y * cs;

            return new XYZ(px, py, unitVector.Z);
        }

        /// <summary>
        /// Only Checks X,Y
        /// </summary>
        public static double CalcXYDist(XYZ point1, XYZ point2)
        {
            // Giving point1 the Z of point2 removes the vertical difference; for example, (0,0,5)
            // and (3,4,0) give 5.
            return ThirdParty.Revit.XYZMath.FindDistance(new XYZ(point1.X, point1.Y, point2.Z), point2);
        }

        public static XYZ FindDirection(this XYZ first, XYZ second)
        {
            return (second - first) .Normalize();
        }

        public static double FindDistance(this XYZ first, XYZ second)
        {
            var X = first.X - second.X;
            var Y = first.Y - second.Y;
            var Z = first.Z - second.Z;

            return System.Math.Sqrt((X * X) + (Y * Y) + (Z * Z));
        }

        public static bool AlmostContains(this IEnumerable<XYZ> pointList, XYZ pointToCheck, double tolerance = 0.005208333333333333)
        {
            if (!pointList.Any())
                return false;

            // Every distance is computed and sorted, and only the smallest is compared, strictly,
            // with the tolerance.
            var distances = pointList.Select(x => x.FindDistance(pointToCheck)).ToList();
            distances.Sort();

            return distances.First() < tolerance; // True or False
        }

        public static string GetWpfPathPoint(XYZ p)
        {
            // Rounds half up by adding 0.5 and flooring, so -2.7 becomes -3 and 2.5 becomes 3.
            int x = (int)System.Math.Floor(p.X + 0.5);
            int y = (int)System.Math.Floor(p.Y + 0.5);
            // Y is negated after rounding; for example, (2.5, 1.2) becomes "3 -1".
            y = -y;

            return x.ToString() + ' ' + y.ToString();
        }

        public static XYZ GetLeftOrBottomMostPoint(XYZ pt, XYZ otherPt)
        {
            var x1 = pt.X;
            var x2 = otherPt.X;
            // X values within 0.001 of each other count as equal, and Y decides instead; for
            // example, (1,5) and (1.0005,2) return (1.0005,2), and with equal Y too, pt is
            // returned.
            if (System.Math.Abs(x1 - x2) < 0.001)
            {
                return pt.Y > otherPt.Y ? otherPt : pt;
            }
            if (x1 > x2)
            {
                return otherPt;
            }
            return pt;
        }

        public static XYZ GetRightOrTopMostPoint(XYZ pt, XYZ otherPt)
        {
            var x1 = pt.X;
            var x2 = otherPt.X;
            if (System.Math.Abs(x1 - x2) < 0.001)
            {
                // With X tied within 0.001, the higher Y wins, and equal Y returns otherPt.
                return pt.Y > otherPt.Y ? pt : otherPt;
            }
            if (x1 > x2)
            {
                return pt;
            }
            return otherPt;
        }

        public static IList<XYZ> GrahamScanCompute(IList<XYZ> pts)
        {
            // The points pass through float Vector3, so the returned coordinates carry float
            // precision.
            return GiftWrapping.GrahamScanCompute(pts.Select(x => x.ToVector3()).ToList()).Select(x=>x.ToXYZ()).ToList();
        }


        public static IList<UV> GrahamScanCompute(IList<UV> pts)
        {
            // The UV values travel as Vector3 with Z = 0, and ToUV drops Z on return.
            return GiftWrapping.GrahamScanCompute(pts.Select(x => x.ToVector3()).ToList()).Select(x => x.ToUV()).ToList();
        }

        public static List<XYZ> ArrayPointBySecondPoint(this XYZ firstPoint, XYZ secondPoint, double segmentLength, double tolerance = 0.001)
        {
            var res = new List<XYZ>();
            var distanceBetweenTwoPoints = firstPoint.DistanceTo(secondPoint);

            if (distanceBetweenTwoPoints > tolerance)
            {
                // The step count is rounded up and each step is exactly segmentLength, so the last
                // point can pass secondPoint; for example, distance 10 and segment 3 give k = 4
                // and points at 0, 3, 6, 9 and 12.
                var k = System.Math.Ceiling(distanceBetweenTwoPoints / segmentLength);
                var line = Line.CreateBound(firstPoint, secondPoint);
                res.Add(firstPoint);

                // The result holds k + 1 points, including firstPoint, and is empty when the two
                // points are within tolerance.
                for (var i = 0; i < k; i++)
                {
                    var lastPt = res[i];
                    var delta = line.Direction.Normalize().Multiply(segmentLength);
                    var newPt = lastPt.Add(delta);
                    res.Add(newPt);
                }
            }

            return res;
        }

        public static List<Line> GetLineSegmentsFromTwoPoints(this XYZ firstPoint, XYZ secondPoint, double segmentLength, double lineLengthLimit = 0.001)
        {
            var res = new List<Line>();
            var distanceBetweenTwoPoints = firstPoint.DistanceTo(secondPoint);

            if (distanceBetweenTwoPoints > lineLengthLimit)
            {
                // Math.Round rounds midpoints to even, so the lines may stop short of secondPoint
                // or pass it; for example, distance 10 and segment 3 give 3 lines covering 9, and
                // distance 10 and segment 4 give 2.5, which rounds to 2.
                var numberOfLines = System.Convert.ToInt32(System.Math.Round(distanceBetweenTwoPoints / segmentLength));
                var line = Line.CreateBound(firstPoint, secondPoint);
                var ptList = new List<XYZ>() { firstPoint };

                for (var i = 0; i < numberOfLines; i++)
                {
                    var lastPt = ptList[i];
                    var delta = line.Direction.Normalize().Multiply(segmentLength);
                    var newPt = lastPt.Add(delta);
                    // Each line runs from the previous end point, so the segments join end to end
                    // along the direction from firstPoint to secondPoint.
                    res.Add(Line.CreateBound(lastPt, newPt));
                    ptList.Add(newPt);
                }
            }

            return res;
        }
    }
}
