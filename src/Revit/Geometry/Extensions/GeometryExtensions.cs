/*
 * Extension methods that convert points between Revit XYZ/UV, System.Numerics Vector3 and the
 * common XY struct, and read geometry from Revit edges, faces, bounding boxes and lines. The edge
 * and face helpers sample at normalized parameters or at the centre of a face's UV bounding box,
 * and FaceCenterXYZ and FaceNormal both build on FaceCenterUV. The bounding-box helpers gather
 * extents from point sets or tessellated curves, measure them, and turn boxes into extruded solids
 * or Outlines. The methods keep no state, and each call stands alone.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace RalveZo.Revit.Geometry.Extensions
{
    public static class GeometryExtensions
    {
        #region XYZ

        /// <summary>
        /// Each double coordinate is cast to float, so precision drops to about seven significant
        /// digits and converting back with ToXYZ does not restore the original value.
        /// </summary>
        public static Vector3 ToVector3(this XYZ pt)
        {
            return new Vector3((float)pt.X, (float)pt.Y, (float)pt.Z);
        }

        public static XYZ ToXYZ(this Vector3 pt)
        {
            return new XYZ(pt.X, pt.Y, pt.Z);
        }

        /// <summary>
        /// The XY struct has no Z, so the result always lies at Z = 0.
        /// </summary>
        public static XYZ ToXYZ(this Common.Structs.XY p)
        {
            return new XYZ(p.X, p.Y, 0);
        }

        public static XYZ ToXYZ(this UV x)
        {
            return new XYZ(x.U, x.V, 0);
        }

        public static Common.Structs.XY ToXY(this XYZ pt)
        {
            return new Common.Structs.XY(pt.X, pt.Y);
        }

        public static Common.Structs.XY ToXY(this UV pt)
        {
            return new Common.Structs.XY(pt.U, pt.V);
        }

        /// <summary>
        /// Compares the raw dot product with 0.001, so the result depends on vector length; only
        /// for unit vectors does it mean the cosine of the angle is below 0.001.
        /// </summary>
        public static bool IsPerpendicular(this XYZ x, XYZ y)
        {
            return System.Math.Abs(x.DotProduct(y)) < 0.001;
        }

        /// <summary>
        /// A near-zero cross product counts as parallel, so opposite directions also pass, and so
        /// does a zero-length vector; as with IsPerpendicular, longer vectors give a larger cross
        /// product at the same angle.
        /// </summary>
        public static bool IsParallel(this XYZ x, XYZ y, double tolerance = 0.0001)
        {
            return x.CrossProduct(y).IsAlmostEqualTo(XYZ.Zero, tolerance);
        }
        #endregion

        #region UV
        /// <summary>
        /// The UV maps to X and Y with Z = 0, and the cast to float loses precision; ToUV drops Z
        /// on the way back.
        /// </summary>
        public static Vector3 ToVector3(this UV uv)
        {
            return new Vector3((float) uv.U, (float) uv.V, 0);
        }

        public static UV ToUV(this Vector3 pt)
        {
            return new UV(pt.X, pt.Y);
        }

        #endregion

        #region EDGE

        /// <summary>
        ///     Returns the direction at the start of the curve.
        /// </summary>
        /// <param name="e">The Edge.</param>
        /// <param name="endDir">The direction at the end of the curve.</param>
        /// <returns>The direction.</returns>
        public static XYZ Direction(this Edge e, out XYZ endDir)
        {
            // BasisX of the derivative transform is the tangent; parameters 0 and 1 are the edge's
            // start and end.
            endDir = e.ComputeDerivatives(1).BasisX.Normalize();

            return e.ComputeDerivatives(0).BasisX.Normalize();
        }

        /// <summary>
        ///     Returns the point at the middle of the edge.
        /// </summary>
        /// <param name="e">The Edge.</param>
        /// <returns>The point</returns>
        public static XYZ Midpoint(this Edge e)
        {
            return e.Evaluate(0.5);
        }

        /// <summary>
        ///     Converts an EdgeArray to a List by iterating through it.
        /// </summary>
        /// <param name="array">The EdgeArray</param>
        /// <returns>The new list.</returns>
        public static List<Edge> ToList(this EdgeArray array)
        {
            var r = new List<Edge>();
            // The edges are copied in the array's enumeration order.
            foreach (Edge e in array)
            {
                r.Add(e);
            }

            return r;
        }
        #endregion

        #region Misc
        /// <summary>
        /// Projects pt2 onto the infinite line through pt1 along direction and measures from pt1,
        /// so only the component along direction counts and the result is never negative; for
        /// example, pt1 at the origin, pt2 at (3,4,0) and direction X give 3.
        /// </summary>
        public static double DistanceToAlongVector(this XYZ pt1, XYZ pt2, XYZ direction)
        {
          
            return Line.CreateUnbound(pt1, direction).Project(pt2).XYZPoint.DistanceTo(pt1);
        }
        #endregion

        #region FACE

        /// <summary>
        ///     Finds the center of a face by its bounding box.
        /// </summary>
        /// <param name="f">The face.</param>
        /// <returns>The center.</returns>
        public static UV FaceCenterUV(this Face f)
        {
            // The face's bounding box is in UV parameter space, not model space.
            var uvTop = f.GetBoundingBox().Max;
            var uvBottom = f.GetBoundingBox().Min;
            // Halving the diagonal and subtracting it from Max gives the box centre; for example,
            // Min (0,0) and Max (4,2) give (2,1).
            var uvSpace = (uvTop - uvBottom) / 2;

            return uvTop - uvSpace;
        }

        /// <summary>
        ///     Finds the center of a face by its bounding box.
        /// </summary>
        /// <param name="f">The face.</param>
        /// <returns>The center.</returns>
        public static XYZ FaceCenterXYZ(this Face f)
        {
            // The UV centre is mapped onto the face surface to give a model-space point.
            return f.Evaluate(FaceCenterUV(f));
        }

        /// <summary>
        ///     Find the direction of an edge at its starting point.
        /// </summary>
        /// <param name="e">The edge.</param>
        /// <returns>The direction.</returns>
        public static XYZ GetEdgeDirection(this Edge e)
        {
            return e.ComputeDerivatives(0).BasisX.Normalize();
        }

        /// <summary>
        ///     Element Inscribed in Boundingbox returned as a Solid
        /// </summary>
        /// <param name="bbox"></param>
        /// <returns></returns>
        public static Solid ToSolid(this BoundingBoxXYZ bbox)
        {
            //Creates curves by vertices
            var pt1 = new XYZ(bbox.Min.X, bbox.Min.Y, bbox.Min.Z);
            // The four corners are taken at Min.Z in the box's own coordinates and run
            // counter-clockwise when seen from +Z, so the four lines join end to end.
            var pt2 = new XYZ(bbox.Max.X, bbox.Min.Y, bbox.Min.Z);
            var pt3 = new XYZ(bbox.Max.X, bbox.Max.Y, bbox.Min.Z);
            var pt4 = new XYZ(bbox.Min.X, bbox.Max.Y, bbox.Min.Z);

            //Creates Curves
            var line1 = Line.CreateBound(pt1, pt2);
            // A box with zero extent in X or Y makes two corners coincide, which Line.CreateBound
            // rejects.
            var line2 = Line.CreateBound(pt2, pt3);
            var line3 = Line.CreateBound(pt3, pt4);
            // line4 returns to pt1, which closes the loop that CurveLoop.Create needs for an
            // extrusion profile.
            var line4 = Line.CreateBound(pt4, pt1);

            //Creates CurveLoop
            var curveArray = new List<Curve>();
            curveArray.Add(line1);
            curveArray.Add(line2);
            curveArray.Add(line3);
            curveArray.Add(line4);

            var borderHeight = bbox.Max.Z - bbox.Min.Z;
            var curveLoop = CurveLoop.Create(curveArray);

            // The base rectangle is extruded up by the box's Z extent, and the solid is then moved
            // by bbox.Transform so that it sits where the box does in the model.
            return SolidUtils.CreateTransformed(GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop>() { curveLoop }, XYZ.BasisZ, borderHeight), bbox.Transform);
        }


        /// <summary>
        ///     Finds the normal of a face by its bounding box.
        /// </summary>
        /// <param name="f">The face.</param>
        /// <returns>The normal</returns>
        public static XYZ FaceNormal(this Face f)
        {
            // The normal is evaluated at the UV box centre, so on a curved face it is the normal
            // at that one point.
            return f.ComputeNormal(FaceCenterUV(f));
        }

        public static IList<Face> ToList(this FaceArray fa)
        {
            var r = new List<Face>();
            foreach (Face face in fa)
            {
                r.Add(face);
            }

            return r;
        }
        #endregion

        #region BBox

        public static BoundingBoxXYZ GetBoundingBox(this IEnumerable<XYZ> points)
        {
            // Returns null for fewer than two points; Count, First and Skip each enumerate the
            // sequence, so a lazily built sequence is run three times.
            if (points.Count() < 2)
                return null;

            var a = points.First();
            double minX = a.X, minY = a.Y, minZ = a.Z;
            double maxX = a.X, maxY = a.Y, maxZ = a.Z;

            // A single pass keeps a running minimum and maximum per axis, seeded with the first
            // point; for example, (1,5,0) and (3,2,-1) give Min (1,2,-1) and Max (3,5,0).
            foreach (var pt in points.Skip(1))
            {
                if (pt.X < minX)
                {
                    minX = pt.X;
                }
                if (pt.X > maxX)
                {
                    maxX = pt.X;
                }

                if (pt.Y < minY)
                {
                    minY = pt.Y;
                }
                if (pt.Y > maxY)
                {
                    maxY = pt.Y;
                }

                if (pt.Z < minZ)
                {
                    minZ = pt.Z;
                }
                if (pt.Z > maxZ)
                {
                    maxZ = pt.Z;
                }
            }

            return new BoundingBoxXYZ
            {
                Min = new XYZ(minX, minY, minZ),
                Max = new XYZ(maxX, maxY, maxZ)
            };
        }

        public static BoundingBoxXYZ GetBoundingBox(this IList<Curve> lines)
        {
            var points = new List<XYZ>();
            foreach (var curve in lines)
            {
                // Tessellate yields points along each curve, so the bounds of curved segments come
                // from those points rather than the exact curve; an empty list gives no points,
                // and the call then returns null.
                points.AddRange(curve.Tessellate());
            }

            return points.GetBoundingBox();
        }

   
        public static double GetWidth(this BoundingBoxXYZ bbox)
        {
            return System.Math.Abs(bbox.Max.X - bbox.Min.X);
        }

        /// <summary>
        /// Height here is the Y extent; GetZHeight gives the vertical one.
        /// </summary>
        public static double GetHeight(this BoundingBoxXYZ bbox)
        {
            return System.Math.Abs(bbox.Max.Y - bbox.Min.Y);
        }

        public static double GetZHeight(this BoundingBoxXYZ bbox)
        {
            return System.Math.Abs(bbox.Max.Z - bbox.Min.Z);
        }

        public static double GetWidth(this BoundingBoxUV bbox)
        {
            return System.Math.Abs(bbox.Max.U - bbox.Min.U);
        }

        public static double GetHeight(this BoundingBoxUV bbox)
        {
            return System.Math.Abs(bbox.Max.V - bbox.Min.V);
        }


        public static Outline ToOutline(this BoundingBoxXYZ bb)
        {
            // Min and Max are used as stored, and the box's Transform is not applied.
            return new Outline(bb.Min, bb.Max);
        }

        #endregion

        #region Lines

        public static bool Overlaps(this Line line1, Line line2, bool includeEnds)
        {
            // True when any of the four endpoints lies on the other line as judged by
            // LineUtil.IsPointOnLine, with includeEnds passed through unchanged; this also catches
            // one line lying wholly within the other.
            return LineUtil.IsPointOnLine(line1.GetEndPoint(0), line2, includeEnds)
                || LineUtil.IsPointOnLine(line1.GetEndPoint(1), line2, includeEnds)
                || LineUtil.IsPointOnLine(line2.GetEndPoint(0), line1, includeEnds)
                || LineUtil.IsPointOnLine(line2.GetEndPoint(1), line1, includeEnds);
        }

        #endregion
    }
}
