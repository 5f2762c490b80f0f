using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Elements.Geometry;
using Elements.Geometry.Solids;
using Line = Elements.Geometry.Line;
using Solid = Elements.Geometry.Solids.Solid;

namespace RalveZo.Morphis.Utilities
{
    /// <summary>
    /// Conversions between the geometry library (Hypar Elements) and Revit.
    /// </summary>
    public static class HyparRevitExtensions
    {
        public static XYZ ToXYZ(this Vector3 vector)
        {
            return new XYZ(vector.X, vector.Y, vector.Z);
        }

        public static Vector3 ToVector3(this XYZ xyz)
        {
            return new Vector3(xyz.X, xyz.Y, xyz.Z);
        }

        public static Autodesk.Revit.DB.Line ToRevitLine(this Line line)
        {
            return Autodesk.Revit.DB.Line.CreateBound(line.Start.ToXYZ(), line.End.ToXYZ());
        }

        /// <summary>
        /// Each curve as the straight lines through its tessellation points, in order.
        /// </summary>
        public static List<Line> ToHyparLines(this IEnumerable<Curve> curves)
        {
            var lines = new List<Line>();
            foreach (var curve in curves)
            {
                var points = curve.Tessellate().Select(p => p.ToVector3()).ToList();
                for (var i = 1; i < points.Count; i++)
                    lines.Add(new Line(points[i - 1], points[i]));
            }
            return lines;
        }

        /// <summary>
        /// A 16-sided tube along the line; the radius is in inches (divided by 12), as for Revit's
        /// cylinders.
        /// </summary>
        public static Solid CreateCylinderFromLine(this Line line, double radius)
        {
            var direction = line.Direction();
            var side = Math.Abs(direction.Z) < 0.9 ? direction.Cross(Vector3.ZAxis).Unitized() : direction.Cross(new Vector3(1, 0, 0)).Unitized();
            var up = side.Cross(direction);
            var circle = Enumerable.Range(0, 16)
                .Select(i => 2 * Math.PI * i / 16)
                .Select(a => line.Start + (side * Math.Cos(a) + up * Math.Sin(a)) * (radius / 12))
                .ToList();

            return new Extrude(new Profile(new Polygon(circle)), line.Length(), direction, false).Solid;
        }
    }
}
