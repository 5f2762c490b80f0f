/*
 * Helpers for Revit lines and curves. Collinearity and point-on-line tests share a triangle-area
 * check. The plane tests intersect a plane with a line, the builders create, offset and extend
 * lines, and the joining helpers merge consecutive same-direction lines into a CurveLoop or fuse
 * overlapping parallel lines from an unordered list. The sides of offsets and perpendiculars come
 * from ±90° rotations in the XY plane.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using ThirdParty.Revit;
using System;
using RalveZo.Common.Math;
using RalveZo.Revit.Geometry;
using RalveZo.Revit.Geometry.Extensions;

namespace RalveZo.Revit.Geometry
{
    public static class LineUtil
    {

        /// <summary>
        /// Function to test whether two lines are collinear with a certain precision
        /// </summary>
        /// <param name="line1">The first line as a Line object</param>
        /// <param name="line2">The second line as a Line object</param>
        /// <returns>Returns true if collinear, false if not.</returns>
        public static bool IsCollinear(this Line line1, Line line2)
        {
            var line1BasePoint = line1.GetEndPoint(0);
            var line1EndPoint = line1.GetEndPoint(1);

            var line2BasePoint = line2.GetEndPoint(0);
            var line2EndPoint = line2.GetEndPoint(1);

            // Each endpoint of line2 is tested against the line through line1's endpoints, so
            // line2 may point either way. The area is half of line1's length times the point's
            // distance from it, so the allowed distance shrinks as line1 gets longer. For line1
            // from (0,0,0) to (10,0,0) and a point at (5,0.001,0) the area is 0.005, well above
            // 1e-6.
            var areaOfFirstTriangle =
              CalcAreaOfTriangleFrom3dPoints(line1BasePoint, line1EndPoint, line2BasePoint);
            var areaOfSecondTriangle =
              CalcAreaOfTriangleFrom3dPoints(line1BasePoint, line1EndPoint, line2EndPoint);

            var areFirstPointsCollinear = areaOfFirstTriangle.IsAlmostEqual(0, 0.000001);
            var areSecondPointsCollinear = areaOfSecondTriangle.IsAlmostEqual(0, 0.000001);

            return areFirstPointsCollinear && areSecondPointsCollinear;
        }

        /// <summary>
        /// Half the length of the cross product of two sides, which stays near zero for collinear
        /// points on long lines, where Heron's formula loses it to rounding.
        /// </summary>
        private static double CalcAreaOfTriangleFrom3dPoints(XYZ a, XYZ b, XYZ c)
        {
            return (b - a).CrossProduct(c - a).GetLength() / 2;
        }


        /// <summary>
        /// Returns true if the given point is on the line.
        /// </summary>
        /// <param name="point">Given point</param>
        /// <param name="line">The line</param>
        /// <param name="includeEndpoints">Should we test including endpoints of the </param>
        public static bool IsPointOnLine(this XYZ point, Autodesk.Revit.DB.Line line, bool includeEndpoints = true)
        {
            var basePoint = line.GetEndPoint(0);
            var endPoint = line.GetEndPoint(1);

            // This rejects points off the infinite line through the endpoints. The distance checks
            // below then keep only points between them.
            var areCollinear = CalcAreaOfTriangleFrom3dPoints(basePoint, endPoint, point).IsAlmostEqual(0, 0.000001);

            if (!areCollinear)
            {
                return false;
            }

            var distanceFromFirstPoint = ThirdParty.Revit.XYZMath.FindDistance(basePoint, point);
            var distanceFromSecondPoint = ThirdParty.Revit.XYZMath.FindDistance(endPoint, point);

            // With includeEndpoints false, a point within 1e-6 of either end is rejected.
            if (!includeEndpoints)
            {
                if (Common.Math.Math.IsAlmostZero(distanceFromFirstPoint, 0.000001) || Common.Math.Math.IsAlmostZero(distanceFromSecondPoint, 0.000001))
                {
                    return false;
                }
            }

            // A collinear point lies between the ends only if it is within one line length of
            // both. For a line from 0 to 10 along X, a point at 12 is 12 from the start and fails.
            if (distanceFromFirstPoint <= line.Length && distanceFromSecondPoint <= line.Length)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Return true if the point is on the plane.
        /// </summary>
        /// <param name="point">Given point</param>
        /// <param name="plane">Given plane</param>
        public static bool isPointOnPlane(XYZ point, Plane plane, double tolerance = 0.000001)
        {
            // The point is on the plane when its distance to its own projection is within
            // tolerance.
            var projectedPoint = plane.ProjectOnto(point);

            if (ThirdParty.Revit.XYZMath.FindDistance(point, projectedPoint).IsAlmostZero(tolerance))
            {
                return true;
            }

            return false;
        }

        public static bool DoPlaneAndLineIntersect(Plane plane, Autodesk.Revit.DB.Line line)
        {
            var planeBasePoint = plane.Origin;
            var planeNormalVector = plane.Normal;

            var lineBasePoint = line.GetEndPoint(0);
            var lineDirectionVector = (line.GetEndPoint(1) - lineBasePoint).Normalize();

            // A line parallel to the plane gives false, even when it lies in the plane.
            if (planeNormalVector.DotProduct(lineDirectionVector).IsAlmostZero(0.000001)) return false;

            // This is the distance t from the line's start along its unit direction to the plane.
            // For a plane through (0,0,5) with normal Z and a line from the origin to (0,0,10), t
            // is 5.
            var parameter =
              (planeNormalVector.DotProduct(planeBasePoint) - planeNormalVector.DotProduct(lineBasePoint))
              /
              planeNormalVector.DotProduct(lineDirectionVector);

            // Only a hit between the two endpoints counts: t from 0 up to the line length.
            if (parameter < 0 || parameter > line.Length) return false;

            return true;
        }

        public static XYZ PlaneAndLineIntersection(Plane plane, Autodesk.Revit.DB.Line line, out double lineParameter)
        {
            var planeBasePoint = plane.Origin;
            var planeNormalVector = plane.Normal;

            var lineBasePoint = line.GetEndPoint(0);
            var lineDirectionVector = (line.GetEndPoint(1) - lineBasePoint).Normalize();

            // For a parallel line, lineParameter is NaN and the returned point is null.
            if (planeNormalVector.DotProduct(lineDirectionVector).IsAlmostZero(0.000001))
            {
                lineParameter = double.NaN;
                return null;
            }

            // Unlike DoPlaneAndLineIntersect, t is not bounded, so the point may lie beyond either
            // end of the line or before its start. A negative lineParameter shows a hit before the
            // start.
            var parameter = (planeNormalVector.DotProduct(planeBasePoint) - planeNormalVector.DotProduct(lineBasePoint))
              /
              planeNormalVector.DotProduct(lineDirectionVector);

            lineParameter = parameter;

            return lineBasePoint + (parameter * lineDirectionVector);
        }

        public static Autodesk.Revit.DB.Line CreateLineFromStartDirectionAndLenght(XYZ startPoint, XYZ direction, double length)
        {
            // The direction is normalized first, so only its heading matters and the result has
            // exactly the given length.
            var secondPoint = startPoint + (direction.Normalize() * length);

            return Autodesk.Revit.DB.Line.CreateBound(startPoint, secondPoint);
        }

        public static Autodesk.Revit.DB.Line CreateLineFromTwoPointsAndLenght(XYZ startPoint,
          XYZ secondPoint,
          double length)
        {
            // The second point only sets the heading. The result starts at startPoint with the
            // requested length, which can be shorter or longer than the distance between the two
            // points.
            var directionLine = Autodesk.Revit.DB.Line.CreateBound(startPoint, secondPoint);

            var resultLine = LineUtil.CreateLineFromStartDirectionAndLenght(startPoint,
              directionLine.Direction,
              length);

            return resultLine;
        }

        /// <summary>
        /// Offset line by distance, sideToggle determines direction of offset relative to curve normal 
        /// </summary>
        public static Autodesk.Revit.DB.Curve OffsetCurveByDistance(this Autodesk.Revit.DB.Curve curveToOffset, double dist, bool sideToggle)
        {
            double rotateAngle;
            if (sideToggle)
            {
                rotateAngle = Common.Math.Math.Angle2Rads(90);
            }
            else
            {
                rotateAngle = Common.Math.Math.Angle2Rads(-90);
            }
            // The direction comes from the curve's endpoints, not from its tangent, so an arc is
            // treated by its chord. The rotated vector is flattened to z = 0, and its cross
            // product with that direction becomes CreateOffset's reference vector. The toggle only
            // changes the sign of the rotation.
            var dir = XYZUtil.FindDirection(curveToOffset.GetEndPoint(0), curveToOffset.GetEndPoint(1));
            var flattened = XYZUtil.RotateUnitVector2D(dir, rotateAngle);
            var offsetVector = new XYZ(flattened.X, flattened.Y, 0);

            return curveToOffset.CreateOffset(dist, offsetVector.CrossProduct(dir));
        }

        public static Autodesk.Revit.DB.Curve OffsetLineByDistance(this Autodesk.Revit.DB.Line lineToOffset, double dist, bool sideToggle)
        {
            var lineDir = lineToOffset.Direction;
            // The direction loses its Z part before rotation, so the offset always lies in the XY
            // plane.
            var flattenToUpVector = new XYZ(lineDir.X, lineDir.Y, 0);
            double rotateAngle;
            if (sideToggle)
            {
                rotateAngle = Common.Math.Math.Angle2Rads(90);
            }
            else
            {
                rotateAngle = Common.Math.Math.Angle2Rads(-90);
            }

            var offsetVector = XYZUtil.RotateUnitVector2D(flattenToUpVector, rotateAngle).Normalize();

            // A bound line keeps its length and direction and only moves its start. An unbound
            // line is rebuilt through its shifted origin.
            if (lineToOffset.IsBound)
            {
                return CreateLineFromStartDirectionAndLenght(startPoint: offsetVector.Multiply(dist) + lineToOffset.GetEndPoint(0),
                                                             direction: lineDir,
                                                             length: lineToOffset.Length);
            }
            return Autodesk.Revit.DB.Line.CreateUnbound(offsetVector.Multiply(dist) + lineToOffset.Origin, lineDir);
        }

        public static bool CompareLinesAndJoin(Autodesk.Revit.DB.Line current, Autodesk.Revit.DB.Line previous, out Autodesk.Revit.DB.Line joined)
        {
            // Lines join only when they point the same way within 0.001. Reversed lines do not
            // join. The joined line spans from previous's start to current's end without checking
            // that the two touch, so callers pass lines in order.
            if (current.Direction.IsAlmostEqualTo(previous.Direction, 0.001))
            {
                joined = Autodesk.Revit.DB.Line.CreateBound(previous.GetEndPoint(0), current.GetEndPoint(1));
                return true;
            }
            joined = current;
            return false;
        }

        public static CurveLoop JoinAdjacentLines(IList<Autodesk.Revit.DB.Line> allCurves)
        {
            IList<Curve> joinedCurves = new List<Curve>();
            // Each line either merges into the last kept line or is appended, so runs of
            // consecutive same-direction lines become one.
            foreach (var curve in allCurves)
            {
                if (!joinedCurves.Any())
                {
                    joinedCurves.Add(curve);
                    continue;
                }
                if (CompareLinesAndJoin(curve, joinedCurves.ElementAt(joinedCurves.Count - 1) as Autodesk.Revit.DB.Line, out var merged))
                {
                    if (merged != curve)
                    {
                        joinedCurves[joinedCurves.Count - 1] = merged;
                    }
                    else
                    {
                        joinedCurves.Add(curve);
                    }
                }
                else
                {
                    joinedCurves.Add(curve);
                }
            }
            // The first kept line is tried as the one that follows the last, which closes a
            // straight run split where the loop starts. With lines starting at (2,0) and the final
            // line (0,0)→(2,0), both run along +X, so the first becomes (0,0)→(5,0) and the last
            // is dropped. An empty input list throws at First().
            if (CompareLinesAndJoin(joinedCurves.First() as Autodesk.Revit.DB.Line,
                                   joinedCurves.Last() as Autodesk.Revit.DB.Line, out var lastCurveJoinAttempt))
            {
                joinedCurves.RemoveAt(joinedCurves.Count - 1);
                joinedCurves[0] = lastCurveJoinAttempt;
            }
            return CurveLoop.Create(joinedCurves);
        }

        public static CurveArray ProfileFromPoints(List<XYZ> pts)
        {
            CurveArray curveArray = new CurveArray();
            var numPts = pts.Count;

            for (var i = 0; i < numPts; i++)
            {
                // Line i runs from the previous point to point i, and the first line runs from the
                // last point back to the first, which closes the profile. For three points the
                // lines are p2→p0, p0→p1 and p1→p2.
                var last = i == 0 ? numPts - 1 : i - 1;
                Autodesk.Revit.DB.Line line = Autodesk.Revit.DB.Line.CreateBound(pts[last], pts[i]);
                curveArray.Append(line);
            }

            return curveArray;
        }

        public static IList<Autodesk.Revit.DB.Line> JoinCollinearLinesFromUnorderedList(
          IList<Autodesk.Revit.DB.Line> lines, double parallelTolerance)
        {
            var newLines = new List<Autodesk.Revit.DB.Line>();

            foreach (var initialLine in lines)
            {
                var currentLine = initialLine;

                // Candidates are compared with the original input line rather than with the
                // growing merged line, and they must be parallel within parallelTolerance and
                // overlap it.
                var overlapping =
                 newLines.Where(l
                  => l.Direction.IsParallel(initialLine.Direction, parallelTolerance))
                 .Where(l => l.Overlaps(initialLine, true))
                 .ToList();


                if (overlapping.Count > 0)
                {
                    foreach (var overlappingLine in overlapping)
                    {
                        // Each absorbed line is removed before the merged line is added at the
                        // end, so the output order differs from the input order.
                        newLines.Remove(overlappingLine);
                        var smallestBasePoint = XYZUtil.GetLeftOrBottomMostPoint(
                          XYZUtil.GetLeftOrBottomMostPoint(currentLine.GetEndPoint(0), currentLine.GetEndPoint(1)),
                          XYZUtil.GetLeftOrBottomMostPoint(overlappingLine.GetEndPoint(0), overlappingLine.GetEndPoint(1)));

                        var largestEndPoint = XYZUtil.GetRightOrTopMostPoint(
                          XYZUtil.GetRightOrTopMostPoint(currentLine.GetEndPoint(0), currentLine.GetEndPoint(1)),
                          XYZUtil.GetRightOrTopMostPoint(overlappingLine.GetEndPoint(0), overlappingLine.GetEndPoint(1)));

                        // Each merge grows currentLine, from the extreme end points of both lines
                        // whichever way they run, so every overlapping span is kept.
                        currentLine = Autodesk.Revit.DB.Line.CreateBound(smallestBasePoint, largestEndPoint);
                    }
                }

                newLines.Add(currentLine);
            }

            return newLines;
        }

        public static Autodesk.Revit.DB.Line ExtendLine(this Autodesk.Revit.DB.Line line, double distance, bool atEnd = true)
        {
            // Extending at the end keeps the start point and pushes the end point further along
            // the direction. A negative distance shortens the line.
            if (atEnd) return LineUtil.CreateLineFromTwoPointsAndLenght(line.GetEndPoint(0), line.GetEndPoint(1),
                                line.Length + distance);

            // To extend at the start, the line is rebuilt from the end toward the start with the
            // longer length and then flipped back, which keeps the original direction. For
            // (0,0,0)-(10,0,0) and 2 the result is (-2,0,0)-(10,0,0).
            var reversed = LineUtil.CreateLineFromTwoPointsAndLenght(line.GetEndPoint(1), line.GetEndPoint(0),
                                                 line.Length + distance);

            return Autodesk.Revit.DB.Line.CreateBound(reversed.GetEndPoint(1), reversed.GetEndPoint(0));
        }

        public static bool IsSameLine(this Autodesk.Revit.DB.Line line1, Autodesk.Revit.DB.Line line2)
        {
            var allPoints =
              new List<XYZ>
              {
                    line1.GetEndPoint(0),
                    line1.GetEndPoint(1)
              };

            // Each endpoint of line2 must be near one of line1's endpoints, so lines that run in
            // opposite directions still match.
            if (allPoints.AlmostContains(line2.GetEndPoint(0), 0.005208333333333333) &&
                    allPoints.AlmostContains(line2.GetEndPoint(1),0.005208333333333333))
            {
                //lines are the same
                return true;
            }

            return false;
        }

        public static bool IsConnected(this Autodesk.Revit.DB.Line line1, Autodesk.Revit.DB.Line line2)
        {
            var line1BasePoint = line1.GetEndPoint(0);
            var line1EndPoint = line1.GetEndPoint(1);

            var line2BasePoint = line2.GetEndPoint(0);
            var line2EndPoint = line2.GetEndPoint(1);


            // Only endpoints are compared, using the default IsAlmostEqualTo tolerance. Lines that
            // cross or overlap away from their ends are not connected.
            if (line1BasePoint.IsAlmostEqualTo(line2BasePoint))
            {
                //Points are connected
                return true;
            }

            if (line1BasePoint.IsAlmostEqualTo(line2EndPoint))
            {
                //Points are connected
                return true;
            }

            if (line1EndPoint.IsAlmostEqualTo(line2BasePoint))
            {
                //Points are connected
                return true;
            }

            if (line1EndPoint.IsAlmostEqualTo(line2EndPoint))
            {
                //Points are connected
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true if the given point is on the line.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <param name="point">Given point</param>
        /// <param name="includeEndpoints">Should we test including endpoints of the </param>
        public static bool IsPointOnLine(this Autodesk.Revit.DB.Line line, XYZ point, bool includeEndpoints = true)
        {
            var basePoint = line.GetEndPoint(0);
            var endPoint = line.GetEndPoint(1);

            // This follows the same steps as the XYZ overload above, only with the line as the
            // receiver.
            var areCollinear = CalcAreaOfTriangleFrom3dPoints(basePoint, endPoint, point).IsAlmostEqual(0, 0.000001);

            if (!areCollinear)
            {
                return false;
            }

            var distanceFromFirstPoint = ThirdParty.Revit.XYZMath.FindDistance(basePoint, point);
            var distanceFromSecondPoint = ThirdParty.Revit.XYZMath.FindDistance(endPoint, point);

            if (!includeEndpoints)
            {
                if (Common.Math.Math.IsAlmostZero(distanceFromFirstPoint, 0.000001) || Common.Math.Math.IsAlmostZero(distanceFromSecondPoint, 0.000001))
                {
                    return false;
                }
            }

            if (distanceFromFirstPoint <= line.Length && distanceFromSecondPoint <= line.Length)
            {
                return true;
            }

            return false;
        }

        public static Autodesk.Revit.DB.Line PerpendicularLineByPointAndDistance(this Autodesk.Revit.DB.Line inputLine, XYZ point, double length, bool reverseSide)
        {
            double rotateAngle;
            if (reverseSide)
            {
                rotateAngle = Common.Math.Math.Angle2Rads(90);
            }
            else
            {
                rotateAngle = Common.Math.Math.Angle2Rads(-90);
            }
            // The perpendicular is built in XY from the line's direction and starts at point,
            // which need not lie on inputLine. reverseSide picks the rotation sign.
            var dir = inputLine.Direction;
            var flattened = XYZUtil.RotateUnitVector2D(dir, rotateAngle);
            var flatXYZ = new XYZ(flattened.X, flattened.Y, 0);

            var newLine = CreateLineFromStartDirectionAndLenght(point, flatXYZ, length);

            return newLine;
        }
    }
}
