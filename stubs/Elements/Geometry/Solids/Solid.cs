// Stand-in for the Elements geometry library: a boundary-represented solid of planar faces, meshed for drawing.
using System.Collections.Generic;
using System.Linq;

namespace Elements.Geometry.Solids
{
    /// <summary>
    /// This stub keeps its faces in a plain list, each bounded by one polygon, and meshes them by
    /// its own ear clipping. Elements' Solid instead keys its faces by id in a dictionary and
    /// bounds each face with half-edge loops.
    /// </summary>
    public class Solid
    {
        /// <summary>Planar faces whose vertices run counter-clockwise seen from outside.</summary>
        public List<Face> Faces { get; } = new List<Face>();

        /// <summary>Each face triangulated (ear clipping) with its own vertices carrying the face normal.</summary>
        public Mesh ToMesh()
        {
            var mesh = new Mesh();
            foreach (var face in Faces)
            {
                var polygon = face.Outer;
                var normal = polygon.AreaNormal().Unitized();
                var vertices = polygon.Vertices.Select(v => mesh.AddVertex(v, normal)).ToList();
                foreach (var (a, b, c) in Triangulate(polygon))
                    mesh.AddTriangle(vertices[a], vertices[b], vertices[c]);
            }
            return mesh;
        }

        private static IEnumerable<(int, int, int)> Triangulate(Polygon polygon)
        {
            var axis = polygon.DroppedAxis();
            var pts = polygon.Vertices.Select(v => Polygon.To2D(v, axis)).ToList();
            var sign = Enumerable.Range(0, pts.Count).Sum(i => Polygon.Orient((0, 0), pts[i], pts[(i + 1) % pts.Count])) < 0 ? -1 : 1;
            var remaining = Enumerable.Range(0, pts.Count).ToList();
            while (remaining.Count > 3)
            {
                var ear = 0;
                for (var i = 0; i < remaining.Count; i++)
                {
                    int p = remaining[(i + remaining.Count - 1) % remaining.Count], c = remaining[i], n = remaining[(i + 1) % remaining.Count];
                    if (sign * Polygon.Orient(pts[p], pts[c], pts[n]) <= 0)
                        continue;
                    if (remaining.Any(o => o != p && o != c && o != n
                            && sign * Polygon.Orient(pts[p], pts[c], pts[o]) >= 0
                            && sign * Polygon.Orient(pts[c], pts[n], pts[o]) >= 0
                            && sign * Polygon.Orient(pts[n], pts[p], pts[o]) >= 0))
                        continue;
                    ear = i;
                    break;
                }
                yield return (remaining[(ear + remaining.Count - 1) % remaining.Count], remaining[ear], remaining[(ear + 1) % remaining.Count]);
                remaining.RemoveAt(ear);
            }
            if (remaining.Count == 3)
                yield return (remaining[0], remaining[1], remaining[2]);
        }
    }

    public class Face
    {
        public Polygon Outer { get; }

        public Face(Polygon outer)
        {
            Outer = outer;
        }
    }
}
