/*
 * Exercises the geometry helpers LineUtil, XYZUtil, SolidUtil and FaceUtil, plus the extension
 * methods. The inputs are small hand-built lines, points and boxes and the walls of a TestModel,
 * with expected values worked out by hand. P builds a point whose z defaults to 0, and L builds a
 * bound line. Same compares points within 1e-6 and prints both when they differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Geometry;
using RalveZo.Revit.Geometry.Extensions;
using Xunit;

namespace RalveZo.Tests
{
    public class GeometryTests
    {
        static XYZ P(double x, double y, double z = 0) => new XYZ(x, y, z);
        static Line L(XYZ a, XYZ b) => Line.CreateBound(a, b);
        static void Same(XYZ expected, XYZ actual) => Assert.True(expected.IsAlmostEqualTo(actual, 1e-6), $"{expected} != {actual}");

        [Fact]
        public void LineUtil_tests_builds_joins_and_offsets_lines()
        {
            // a runs along the x axis from 0 to 10 and is reused through the test.
            var a = L(P(0, 0), P(10, 0));
            // Collinear only needs the same infinite line, so (12,0)-(15,0) beyond a's end counts,
            // while the parallel line one unit up does not.
            Assert.True(a.IsCollinear(L(P(12, 0), P(15, 0))));
            Assert.False(a.IsCollinear(L(P(0, 1), P(10, 1))));
            Assert.True(LineUtil.IsPointOnLine(P(5, 0), a));
            // With false as the second argument, a's own end point (10,0) is rejected. The default
            // call accepts (5,0) but not (11,0), beyond the end.
            Assert.False(a.IsPointOnLine(P(10, 0), false));
            Assert.False(LineUtil.IsPointOnLine(P(11, 0), a));
            // Long lines: a point along the line lies on it, and a line along it is collinear with it.
            var longLine = L(P(0, 0), P(1000.3, 700.7));
            // (200.06, 140.14) is 0.2 of the way along and (600.18, 420.42) is 0.6, so the checks
            // must tolerate rounding at these larger coordinates.
            Assert.True(LineUtil.IsPointOnLine(P(200.06, 140.14), longLine));
            Assert.True(longLine.IsCollinear(L(P(200.06, 140.14), P(600.18, 420.42))));

            var plane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, P(0, 0, 2));
            var up = L(P(1, 1), P(1, 1, 5));
            // The plane lies at z = 2. The vertical line spans z 0 to 5 and so crosses it; a lies
            // at z = 0, parallel to the plane; a plane at z = 6 lies past the line's top.
            Assert.True(LineUtil.DoPlaneAndLineIntersect(plane, up));
            Assert.False(LineUtil.DoPlaneAndLineIntersect(plane, a));
            Assert.False(LineUtil.DoPlaneAndLineIntersect(Plane.CreateByNormalAndOrigin(XYZ.BasisZ, P(0, 0, 6)), up));
            // The point is (1,1,2), and t comes out as 2, the distance from the start at z = 0,
            // not the fraction 0.4 of the length 5.
            Same(P(1, 1, 2), LineUtil.PlaneAndLineIntersection(plane, up, out var t));
            Assert.Equal(2, t, 9);
            // A line parallel to the plane gives null and a NaN parameter.
            Assert.Null(LineUtil.PlaneAndLineIntersection(plane, a, out var nan));
            Assert.True(double.IsNaN(nan));
            Assert.True(LineUtil.isPointOnPlane(P(3, 4, 2), plane));
            Assert.False(LineUtil.isPointOnPlane(P(3, 4, 3), plane));

            // The direction (0,2) is treated as a unit direction, so length 5 ends at (0,5).
            Same(P(0, 5), LineUtil.CreateLineFromStartDirectionAndLenght(XYZ.Zero, P(0, 2), 5).GetEndPoint(1));
            Same(P(4, 0), LineUtil.CreateLineFromTwoPointsAndLenght(XYZ.Zero, P(1, 0), 4).GetEndPoint(1));
            // Extending by 2 moves the end to (12,0). With false, only the start moves, to (-2,0),
            // and the end stays at (10,0).
            Same(P(12, 0), a.ExtendLine(2).GetEndPoint(1));
            var atStart = a.ExtendLine(2, false);
            Same(P(-2, 0), atStart.GetEndPoint(0));
            Same(P(10, 0), atStart.GetEndPoint(1));

            // For a line running along +x, true offsets one unit to +y and false to -y. The offset
            // keeps an unbound line unbound and moves its origin.
            var left = (Line)a.OffsetLineByDistance(1, true);
            Same(P(0, 1), left.GetEndPoint(0));
            Same(P(10, 1), left.GetEndPoint(1));
            var unbound = (Line)Line.CreateUnbound(XYZ.Zero, XYZ.BasisX).OffsetLineByDistance(1, false);
            Assert.False(unbound.IsBound);
            Same(P(0, -1), unbound.Origin);
            Same(P(0, -2), a.OffsetCurveByDistance(2, false).GetEndPoint(0));
            // The perpendicular starts at (5,0) on a and with true runs 3 units to +y.
            Same(P(5, 3), a.PerpendicularLineByPointAndDistance(P(5, 0), 3, true).GetEndPoint(1));

            // The first two pieces, 0 to 5 and 5 to 10, are collinear and merge, so five lines
            // become a loop of four whose first curve is 10 long.
            var loop = LineUtil.JoinAdjacentLines(new List<Line> { L(P(0, 0), P(5, 0)), L(P(5, 0), P(10, 0)), L(P(10, 0), P(10, 5)), L(P(10, 5), P(0, 5)), L(P(0, 5), P(0, 0)) });
            Assert.Equal(4, loop.NumberOfCurves());
            Assert.Equal(10, loop.First().Length, 9);
            // Three points give a closed 3-4-5 triangle: three curves with a total length of 12.
            var profile = LineUtil.ProfileFromPoints(new List<XYZ> { P(0, 0), P(4, 0), P(0, 3) });
            Assert.Equal(3, profile.Size);
            Assert.Equal(12, profile.Cast<Curve>().Sum(c => c.Length), 9);

            // 0 to 5 and 4 to 9 overlap and merge into 0 to 9, the second entry. The short line at
            // y = 3 stays apart.
            var joined = LineUtil.JoinCollinearLinesFromUnorderedList(new List<Line> { L(P(0, 0), P(5, 0)), L(P(0, 3), P(1, 3)), L(P(4, 0), P(9, 0)) }, 1e-4);
            Assert.Equal(2, joined.Count);
            Same(P(9, 0), joined[1].GetEndPoint(1));
            Assert.Equal(9, joined[1].Length, 9);
            // A line bridging two kept lines joins all three; lines running the other way join by their extents.
            var bridged = LineUtil.JoinCollinearLinesFromUnorderedList(new List<Line> { L(P(0, 0), P(4, 0)), L(P(6, 0), P(10, 0)), L(P(3, 0), P(7, 0)) }, 1e-4);
            // 0 to 4 and 6 to 10 do not touch, but 3 to 7 overlaps both, so all three join into 0
            // to 10.
            Assert.Equal(10, bridged.Single().Length, 9);
            Assert.Equal(9, LineUtil.JoinCollinearLinesFromUnorderedList(new List<Line> { L(P(5, 0), P(0, 0)), L(P(9, 0), P(4, 0)) }, 1e-4).Single().Length, 9);

            // IsSameLine ignores direction but not length. IsConnected holds for lines sharing the
            // end (10,0), not for a line that never touches a.
            Assert.True(a.IsSameLine(L(P(10, 0), P(0, 0))));
            Assert.False(a.IsSameLine(L(P(0, 0), P(9, 0))));
            Assert.True(a.IsConnected(L(P(10, 5), P(10, 0))));
            Assert.False(a.IsConnected(L(P(3, 1), P(3, 5))));
        }

        [Fact]
        public void XYZUtil_turns_measures_and_arrays_points()
        {
            // The plane at z = 2 lifts (3,4) to height 2.
            Same(P(3, 4, 2), XYZUtil.Point2Plane(Plane.CreateByNormalAndOrigin(XYZ.BasisZ, P(0, 0, 2)), 3, 4));
            // A quarter turn takes (2,0) to (0,2) and keeps z = 1.
            Same(P(0, 2, 1), P(2, 0, 1).RotateUnitVector2D(Math.PI / 2));
            // The distance in xy ignores z: 3 and 4 give 5 despite z = 9. FindDistance counts z:
            // 3, 4, 12 give 13.
            Assert.Equal(5, XYZUtil.CalcXYDist(P(0, 0), P(3, 4, 9)), 9);
            Same(P(0.6, 0.8), XYZUtil.FindDirection(P(0, 0), P(3, 4)));
            Assert.Equal(13, XYZUtil.FindDistance(P(0, 0), P(3, 4, 12)), 9);
            // A gap of 0.001 counts as contained and 0.1 does not; an empty set never contains a
            // point.
            Assert.True(new[] { P(0, 0), P(1, 1) }.AlmostContains(P(0.001, 0)));
            Assert.False(new[] { P(0, 0) }.AlmostContains(P(0.1, 0)));
            Assert.False(new XYZ[0].AlmostContains(P(0, 0)));
            // x and y are rounded to whole numbers and y changes sign, because WPF's y axis grows
            // downward: (2.4, 3.6) gives "2 -4".
            Assert.Equal("2 -4", XYZUtil.GetWpfPathPoint(P(2.4, 3.6)));

            // x values of 1 and 1.0005 count as equal, so the lower y decides; when the x values
            // clearly differ, the smaller x decides. The right-or-top rule mirrors this.
            Same(P(1.0005, 2), XYZUtil.GetLeftOrBottomMostPoint(P(1, 5), P(1.0005, 2)));
            Same(P(1, 0), XYZUtil.GetLeftOrBottomMostPoint(P(3, 0), P(1, 0)));
            Same(P(1, 5), XYZUtil.GetRightOrTopMostPoint(P(1, 5), P(1.0005, 2)));
            Same(P(3, 0), XYZUtil.GetRightOrTopMostPoint(P(1, 0), P(3, 0)));

            // (2,1) lies inside the square and drops out of the hull. The UV overload likewise
            // drops (1,0.5) from its triangle.
            var hull = XYZUtil.GrahamScanCompute(new List<XYZ> { P(0, 0), P(4, 0), P(2, 1), P(4, 4), P(0, 4) });
            Assert.Equal(4, hull.Count);
            Assert.DoesNotContain(hull, p => p.IsAlmostEqualTo(P(2, 1)));
            Assert.Equal(3, XYZUtil.GrahamScanCompute(new List<UV> { new UV(0, 0), new UV(2, 0), new UV(1, 0.5), new UV(0, 2) }).Count);

            // Points step 3 apart from the start: 0, 3, 6, 9 and 12, so the last one goes past the
            // second point. A second point only 0.0005 away gives no points.
            var points = P(0, 0).ArrayPointBySecondPoint(P(10, 0), 3);
            Assert.Equal(5, points.Count);
            Same(P(12, 0), points.Last());
            Assert.Empty(P(0, 0).ArrayPointBySecondPoint(P(0.0005, 0), 3));
            // Segments 0-3, 3-6 and 6-9 fit in the length 10; the leftover from 9 to 10 is not
            // returned.
            var segments = P(0, 0).GetLineSegmentsFromTwoPoints(P(10, 0), 3);
            Assert.Equal(3, segments.Count);
            Same(P(9, 0), segments.Last().GetEndPoint(1));
        }

        [Fact]
        public void SolidUtil_unites_finds_faces_and_makes_cylinders()
        {
            var model = new TestModel();
            var solids = model.Walls.Take(3).Select(SolidUtil.GetSolidGeometry).ToList();
            // The south wall is 20 long, 2/3 thick and 10 high.
            Assert.Equal(20 * 2.0 / 3 * 10, solids[0].Volume, 6);

            // The east wall overlaps the south and north walls in a 1/3 x 1/3 x 10 column at each corner.
            var union = SolidUtil.SolidByUnion(solids);
            Assert.Equal((20 + 10 + 20) * 2.0 / 3 * 10 - 2 * 10.0 / 9, union.Volume, 6);
            // Uniting a single solid returns that same instance.
            Assert.Same(solids[0], SolidUtil.SolidByUnion(solids.Take(1).ToList()));

            // The south wall's outer face lies at y = -1/3, facing -y. A point at y = -1 lies on
            // no face, so it gives null.
            var face = (PlanarFace)SolidUtil.GetFaceFromSolid(solids[0], P(10, -1.0 / 3, 5));
            Same(-XYZ.BasisY, face.FaceNormal);
            Assert.Null(SolidUtil.GetFaceFromSolid(solids[0], P(10, -1, 5)));

            // The expected volume π·0.25·10 is that of radius 0.5 over height 10, so the argument
            // 6 gives a radius of 0.5. The tolerance of 0.05 leaves room for a faceted solid.
            var cylinder = L(P(0, 0), P(0, 0, 10)).CreateCylinderFromLine(6);
            Assert.Equal(Math.PI * 0.25 * 10, cylinder.Volume, 0.05);
            Same(P(0, 0, 5), cylinder.ComputeCentroid());
        }

        [Fact]
        public void FaceUtil_finds_the_face_seen_at_a_point()
        {
            var model = new TestModel();
            var south = model.Walls[0];
            var onSouthFace = P(10, -1.0 / 3, 5);
            var uidoc = new UIDocument(model.Doc) { ActiveView = model.View3D };
            // With the 3D view active, the face found at a point on the south wall's outer face
            // belongs to that wall and reports the point itself.
            var reference = FaceUtil.GetFaceReferenceAtPoint(uidoc, onSouthFace, null);
            Assert.Equal(south.Id, reference.ElementId);
            Same(onSouthFace, reference.GlobalPoint);

            // Not a 3D view: the ray comes down from above through the given 3D view, past the model here.
            uidoc.ActiveView = model.Plan;
            Assert.Null(FaceUtil.GetFaceReferenceAtPoint(uidoc, P(50, 50, 5), model.View3D));

            // Projecting the point onto the face and evaluating it again gives the point back. A
            // point inside the walls' ring, on no face of the south wall, gives null.
            var face = FaceUtil.GetFaceFamilyInstance(south, onSouthFace);
            Same(onSouthFace, face.Evaluate(face.Project(onSouthFace).UVPoint));
            Assert.Null(FaceUtil.GetFaceFamilyInstance(south, P(10, 5, 5)));
            Assert.False(FaceUtil.IsConcave(face));
            // The face spans x 0 to 20 and z 0 to 10, so its centre is (10, -1/3, 5).
            Same(P(10, -1.0 / 3, 5), face.Evaluate(face.GetFaceCenter()));
        }

        [Fact]
        public void GeometryExtensions_convert_measure_and_box()
        {
            Same(P(1, 2, 3), P(1, 2, 3).ToVector3().ToXYZ());
            Same(P(1, 2), new UV(1, 2).ToXYZ());
            Same(P(1, 2), P(1, 2, 3).ToXY().ToXYZ());
            Assert.Equal(2, new UV(1, 2).ToXY().Y);
            // The trip through Vector3 is checked only to 6 places.
            Assert.Equal(2, new UV(1, 2).ToVector3().ToUV().V, 6);
            Assert.True(XYZ.BasisX.IsPerpendicular(XYZ.BasisY));
            // Nearly opposite vectors are not perpendicular.
            Assert.False(XYZ.BasisX.IsPerpendicular(P(-1, 0.1)));
            Assert.True(XYZ.BasisX.IsParallel(-XYZ.BasisX));
            Assert.False(XYZ.BasisX.IsParallel(XYZ.BasisY));
            // The offset (3,4) measured along x is 3.
            Assert.Equal(3, P(0, 0).DistanceToAlongVector(P(3, 4), XYZ.BasisX), 9);

            var box = new BoundingBoxXYZ { Min = P(0, 0), Max = P(2, 3, 4), Transform = Transform.CreateTranslation(P(10, 0)) };
            // The solid applies the box's translation of 10 in x: its volume is 24 and its
            // centroid (11, 1.5, 2). Width, height and z height come from the untranslated
            // corners.
            var solid = box.ToSolid();
            Assert.Equal(24, solid.Volume, 9);
            Same(P(11, 1.5, 2), solid.ComputeCentroid());
            Assert.Equal(2, box.GetWidth());
            Assert.Equal(3, box.GetHeight());
            Assert.Equal(4, box.GetZHeight());
            // The arguments read as min u, min v, max u, max v: width 5 - 1 = 4 and height 3 - 1 =
            // 2.
            Assert.Equal(4, new BoundingBoxUV(1, 1, 5, 3).GetWidth());
            Assert.Equal(2, new BoundingBoxUV(1, 1, 5, 3).GetHeight());
            // The outline keeps the untranslated maximum (2,3,4), unlike ToSolid above.
            Same(P(2, 3, 4), box.ToOutline().MaximumPoint);

            var top = solid.Faces.ToList().Single(f => f.FaceNormal().IsAlmostEqualTo(XYZ.BasisZ));
            Same(P(11, 1.5, 4), top.FaceCenterXYZ());
            Same(top.FaceCenterXYZ(), top.Evaluate(top.FaceCenterUV()));
            var edges = solid.Edges.ToList();
            Assert.Equal(12, edges.Count);
            var edge = edges.First();
            // A straight edge has the same direction at both ends, so the start and end directions
            // both equal GetEdgeDirection.
            Same(edge.GetEdgeDirection(), edge.Direction(out var endDirection));
            Same(endDirection, edge.GetEdgeDirection());
            Same((edge.AsCurve().GetEndPoint(0) + edge.AsCurve().GetEndPoint(1)) / 2, edge.Midpoint());

            var points = new[] { P(1, 5, 0), P(-2, 0, 3), P(4, 1, -1) };
            // The minimum is taken per axis, giving (-2,0,-1). A single point gives null.
            Same(P(-2, 0, -1), points.GetBoundingBox().Min);
            Assert.Null(points.Take(1).GetBoundingBox());
            Same(P(4, 5, 3), new List<Curve> { L(points[0], points[1]), L(points[1], points[2]) }.GetBoundingBox().Max);

            Assert.True(L(P(0, 0), P(5, 0)).Overlaps(L(P(3, 0), P(8, 0)), true));
            Assert.False(L(P(0, 0), P(5, 0)).Overlaps(L(P(5, 0), P(8, 0)), false));
            Assert.False(L(P(0, 0), P(4, 4)).Overlaps(L(P(0, 4), P(4, 0)), true));
        }

        [Fact]
        public void ColorExtensions_keep_an_opaque_colour_opaque()
        {
            // Revit transparency 0 means fully opaque, so the system colour's alpha is 255.
            Assert.Equal(255, RalveZo.Revit.Extensions.ColorExtensions.ToSystemColor(new ColorWithTransparency(10, 20, 30, 0)).A);
        }

        [Fact]
        public void CurveExtensions_give_end_directions_and_midpoints()
        {
            // A quarter circle of radius 2 from angle 0 to π/2 starts heading +y and ends heading
            // -x. Its midpoint at 45 degrees is (√2, √2).
            var arc = Arc.Create(Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero), 2, 0, Math.PI / 2);
            Same(XYZ.BasisY, arc.Direction(out var end));
            Same(-XYZ.BasisX, end);
            Same(P(Math.Sqrt(2), Math.Sqrt(2)), arc.Midpoint());
            Same(XYZ.BasisX, L(P(0, 0), P(3, 0)).Direction());
        }
    }
}
