/*
 * Solid helpers for Revit geometry. SolidByUnion merges a list of solids into one by Boolean
 * union. GetSolidGeometry returns the first solid with faces from an element, looking inside
 * geometry instances. GetFaceFromSolid, which FaceUtil calls, finds the face a point lies on.
 * CreateCylinderFromLine extrudes a circle along a line.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace RalveZo.Revit.Geometry
{
    public static class SolidUtil
    {
        //Create a solid from union of all solids in a list
        public static Solid SolidByUnion(List<Solid> solids)
        {
            // Recursion unions the first solid with the union of the rest, so four solids give s0
            // ∪ (s1 ∪ (s2 ∪ s3)). An empty list falls to the last branch and fails on solids[0].
            if (solids.Count > 2)
            {
                var ws = solids.GetRange(1, solids.Count - 1).ToList();
                Solid body1 = solids[0];
                Solid bodyUnion = SolidUtil.SolidByUnion(ws);
                return BooleanOperationsUtils.ExecuteBooleanOperation(body1, bodyUnion, BooleanOperationsType.Union);
            }
            else if (solids.Count == 1)
            {
                return solids.First();
            }
            else
            {
                Solid body1 = solids[0];
                Solid body2 = solids[1];
                return BooleanOperationsUtils.ExecuteBooleanOperation(body1, body2, BooleanOperationsType.Union);
            }
        }

        //gets a solid geometry from element
        public static Solid GetSolidGeometry(Element ele)
        {
            var geo = ele.get_Geometry(new Options
            {
                ComputeReferences = true
            });
            if (geo == null) return null;

            foreach (var obj in geo)
            {
                // A geometry instance is searched before the top-level check, and the first solid
                // with at least one face wins. Empty solids and any later solids are ignored. The
                // result is null when nothing qualifies.
                if (obj.GetType() == typeof(GeometryInstance))
                {
                    var inst = (GeometryInstance)obj;
                    foreach (var instObj in inst.GetInstanceGeometry())
                    {
                        if (instObj is Solid solid && solid.Faces.Size > 0) return solid;
                    }
                }

                if (obj is Solid s && s.Faces.Size > 0) return s;
            }

            return null;
        }

        //finds starting face (helper method)
        public static Face GetFaceFromSolid(Solid s, XYZ pickedPt)
        {
            Face revFace = null;
            foreach (Face f in s.Faces)
            {
                // A face matches when projecting the point onto it lands within 1e-7 of the point,
                // meaning the point lies on that face. A null projection compares as false.
                double tol = 0.0000001;

                try
                {
                    IntersectionResult intersectionResult = f.Project(pickedPt);
                    if (intersectionResult?.XYZPoint?.DistanceTo(pickedPt) < tol)
                    {
                        revFace = f;
                        return revFace;
                    }
                }
                catch (System.NullReferenceException)
                {
                    continue; //face may not exist anymore so skip it 
                }
            }
            return revFace;
        }

        public static Solid CreateCylinderFromLine(this Autodesk.Revit.DB.Line line, double radius)
        {
            var plane = Plane.CreateByNormalAndOrigin(
              line.Direction, line.GetEndPoint(0));


            // The circular profile is two half arcs of radius radius / 12 on the plane normal to
            // the line at its start, because a CurveLoop needs bounded curves.
            var arc1 = Arc.Create(plane, radius / 12, 0, Common.Math.Math.Angle2Rads(180));
            var arc2 = Arc.Create(plane, radius / 12, Common.Math.Math.Angle2Rads(180), Common.Math.Math.Angle2Rads(360));
            var loop = Autodesk.Revit.DB.CurveLoop.Create(new List<Curve>
            {
              arc1,
              arc2
            });

            // The profile is extruded from the start along the line's direction by the line's full
            // length.
            var solid = GeometryCreationUtilities.CreateExtrusionGeometry(new List<Autodesk.Revit.DB.CurveLoop>() { loop }, line.Direction, line.Length);
            return solid;
        }
    }
}
