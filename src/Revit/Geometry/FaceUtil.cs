/*
 * Finds faces and face references for picked points and tests face shape. GetFaceReferenceAtPoint
 * casts a ray along the view direction to get a model face reference. GetFaceFamilyInstance walks
 * an element's geometry, descending into geometry instances through GetFaceGeometryInstance, and
 * asks SolidUtil.GetFaceFromSolid for the face holding the point. IsConcave uses GetFaceCenter to
 * pick the sample points for its normal test.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Linq;

namespace RalveZo.Revit.Geometry
{
    public static class FaceUtil
    {
        // An options object to specify that references should be computed in face or curve geometry.
        static readonly Options opsWithRefs = new Options { ComputeReferences = true };

        public static Reference GetFaceReferenceAtPoint(
UIDocument uidoc, XYZ ptOnFace, View3D v)
        {
            // The ray starts 1000 units in front of ptOnFace along the view direction and runs
            // back toward it, so any face between the start and the point, such as an element in
            // front of it, comes back instead.
            View view = uidoc.ActiveGraphicalView;
            var viewDir = view.ViewDirection;
            var start = ptOnFace + 1000 * viewDir;

            //Extra steps are needed to get model references instead of link references.
            ElementCategoryFilter categoryFilter =
                new ElementCategoryFilter((BuiltInCategory)(-2000055), true);

            // A 3D active view replaces the passed view, which is only used when the active view
            // is not 3D. The result is null when the ray hits nothing.
            if (view is View3D) v = (View3D)view;
            ReferenceIntersector ri = new ReferenceIntersector
                    (categoryFilter, FindReferenceTarget.Face, v);
            ri.FindReferencesInRevitLinks = false;
            var result = ri.FindNearest(start, -viewDir);
            return result?.GetReference();
        }

        public static Face GetFaceFamilyInstance(Element e, XYZ pickedPt)
        {
            Face revFace = null;

            //Get GeometryElement
            GeometryElement geo = e.get_Geometry(opsWithRefs);
            if (null == geo)
            {
                return null;
            }

            //Work through GeometryElement
            foreach (GeometryObject gGeoInst in geo)
            {
                if (gGeoInst.GetType() == typeof(GeometryInstance))
                {
                    revFace = GetFaceGeometryInstance(
                                (GeometryInstance)gGeoInst, pickedPt);
                    if (null != revFace) { return revFace; };
                }
                if (gGeoInst.GetType() == typeof(Solid))
                {
                    revFace = SolidUtil.GetFaceFromSolid((Solid)gGeoInst, pickedPt);
                }
                if (null != revFace) { return revFace; }
            }
            return null;
        }

        public static Face GetFaceGeometryInstance(
            GeometryInstance geoInstance,
            XYZ pickedPt)
        {
            var igeoInstGeo = geoInstance.GetInstanceGeometry().GetEnumerator();
            Face rgFace = null;
            // Non-solid objects such as curves are skipped, and the loop stops at the first solid
            // that has a face touching the point.
            while (null == rgFace && igeoInstGeo.MoveNext())
            {
                Solid rgSolid = igeoInstGeo.Current as Solid;
                if (rgSolid == null) { continue; }
                rgFace = SolidUtil.GetFaceFromSolid(rgSolid, pickedPt);
                if (null != rgFace) { return rgFace; }
            }
            return null;
        }

        public static bool IsConcave(Face face)
        {
            // The normals at the face centre and at a point 0.01 further along U are extended as
            // unbound lines. On a surface that curves toward its normal side they meet in front of
            // the face, for example on the axis of the inner face of a hole.
            var facecent = GetFaceCenter(face);
            UV basePt = new UV(.01, 0);
            var ptOnFace = face.Evaluate((facecent));
            var localnormal = face.ComputeNormal(facecent);
            var ptOnOtherFace = face.Evaluate((facecent + basePt));
            var othernormal = face.ComputeNormal(facecent + basePt);
            Line ray1 = Line.CreateUnbound(ptOnFace, localnormal);
            Line ray2 = Line.CreateUnbound(ptOnOtherFace, othernormal);
            ray1.Intersect(ray2, out var results);


            // Parallel normals, as on a flat face, give no intersection, so the result is false.
            var intersectresult = results != null && results.Size > 0 ? results[0] : null;
            if (intersectresult is null) { return false; }
            var interpoint = intersectresult.XYZPoint;
            var dir = ThirdParty.Revit.XYZMath.FindDirection(ptOnFace, interpoint);

            // The face counts as concave only when the direction from the centre point toward the
            // crossing matches the normal. Normals on a convex cylinder meet behind the face,
            // which gives the opposite direction and false.
            if (dir.IsAlmostEqualTo(localnormal)) { return true; }

            return false;
        }

        /// <summary>
        /// Midpoint of the UV bounding box: for min (0,0) and max (4,2) the offset is (2,1) and the
        /// result is (2,1). On a trimmed face, such as one with a hole, this point can lie outside
        /// the face's trimmed area.
        /// </summary>
        public static UV GetFaceCenter(this Face f)
        {
            var max = f.GetBoundingBox().Max;
            var min = f.GetBoundingBox().Min;
            var offsetUV = (max - min) / 2;
            return max - offsetUV;
        }
    }
}
