// Stand-in for Revit's boolean union of solids (Autodesk.Revit.DB.BooleanOperationsUtils): planar-faced solids united through BSP trees.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    internal static partial class SolidUnion
    {
        const double Eps = 1e-7;

        sealed partial class Poly
        {
            internal readonly List<XYZ> P; internal readonly XYZ N; internal readonly double W;
            internal Poly(List<XYZ> p, XYZ n) { P = p; N = n; W = n.DotProduct(p[0]); }
            internal Poly Flip() => new Poly(Enumerable.Reverse(P).ToList(), -N);
        }

        /// <summary>A node of a BSP tree: the polygons in its plane, the subtrees in front (outside) and behind.</summary>
        sealed partial class Node
        {
            XYZ n; double w; Node front, back;
            List<Poly> polys = new List<Poly>();
            internal Node(List<Poly> list) { Build(list); }

            internal void Build(List<Poly> list)
            {
                if (list.Count == 0) return;
                if (n == null) { n = list[0].N; w = list[0].W; }
                List<Poly> f = new List<Poly>(), b = new List<Poly>();
                foreach (var p in list) Split(n, w, p, polys, polys, f, b);
                if (f.Count > 0) { if (front == null) front = new Node(f); else front.Build(f); }
                if (b.Count > 0) { if (back == null) back = new Node(b); else back.Build(b); }
            }

            /// <summary>The parts of the polygons outside this tree's solid.</summary>
            internal List<Poly> Clip(List<Poly> list)
            {
                if (n == null) return list.ToList();
                List<Poly> f = new List<Poly>(), b = new List<Poly>();
                foreach (var p in list) Split(n, w, p, f, b, f, b);
                f = front != null ? front.Clip(f) : f;
                b = back != null ? back.Clip(b) : new List<Poly>();
                return f.Concat(b).ToList();
            }

            internal void ClipTo(Node other) { polys = other.Clip(polys); front?.ClipTo(other); back?.ClipTo(other); }

            internal void Invert()
            {
                polys = polys.Select(p => p.Flip()).ToList();
                if (n != null) { n = -n; w = -w; }
                (front, back) = (back, front);
                front?.Invert(); back?.Invert();
            }

            internal IEnumerable<Poly> All() => polys.Concat(front?.All() ?? Enumerable.Empty<Poly>()).Concat(back?.All() ?? Enumerable.Empty<Poly>());
        }

        static void Split(XYZ n, double w, Poly poly, List<Poly> coFront, List<Poly> coBack, List<Poly> front, List<Poly> back)
        {
            var d = poly.P.Select(p => n.DotProduct(p) - w).ToList();
            bool anyFront = d.Any(x => x > Eps), anyBack = d.Any(x => x < -Eps);
            if (!anyFront && !anyBack) (n.DotProduct(poly.N) > 0 ? coFront : coBack).Add(poly);
            else if (!anyBack) front.Add(poly);
            else if (!anyFront) back.Add(poly);
            else
            {
                List<XYZ> f = new List<XYZ>(), b = new List<XYZ>();
                for (int i = 0; i < d.Count; i++)
                {
                    int j = (i + 1) % d.Count;
                    if (d[i] >= -Eps) f.Add(poly.P[i]);
                    if (d[i] <= Eps) b.Add(poly.P[i]);
                    if ((d[i] > Eps && d[j] < -Eps) || (d[i] < -Eps && d[j] > Eps))
                    {
                        var x = poly.P[i] + (poly.P[j] - poly.P[i]) * (d[i] / (d[i] - d[j]));
                        f.Add(x); b.Add(x);
                    }
                }
                if (f.Count >= 3) front.Add(new Poly(f, poly.N));
                if (b.Count >= 3) back.Add(new Poly(b, poly.N));
            }
        }

        /// <summary>
        /// Every face of the result is one convex piece of a split input face, so one flat side of
        /// the united solid can come back as several faces. Only planar faces are handled here,
        /// while Revit's boolean union also works on solids with curved faces.
        /// </summary>
        internal static Solid Union(Solid solid0, Solid solid1)
        {
            Node a = new Node(Polys(solid0)), b = new Node(Polys(solid1));
            a.ClipTo(b); b.ClipTo(a); b.Invert(); b.ClipTo(a); b.Invert();
            a.Build(b.All().ToList());
            return new Solid(a.All().Where(p => GeometryMath.Newell(p.P).GetLength() > 1e-12).Select(p => new PlanarFace(new List<List<XYZ>> { p.P })));
        }

        static List<Poly> Polys(Solid solid) =>
            solid.faces.SelectMany(f => Convex(f).Where(p => GeometryMath.Newell(p).GetLength() > 1e-12).Select(p => new Poly(p, f.FaceNormal))).ToList();

        /// <summary>The face as convex pieces: itself when convex without holes, else ear-clipped triangles, holes first bridged to the outer loop.</summary>
        static IEnumerable<List<XYZ>> Convex(PlanarFace f)
        {
            UV Uv(XYZ p) => new UV((p - f.Origin).DotProduct(f.XVector), (p - f.Origin).DotProduct(f.YVector));
            double Cross(XYZ a, XYZ b, XYZ c) { UV p = Uv(a), q = Uv(b), r = Uv(c); return (q.U - p.U) * (r.V - p.V) - (q.V - p.V) * (r.U - p.U); }
            bool Crosses(XYZ a, XYZ b, XYZ c, XYZ d) => Cross(a, b, c) * Cross(a, b, d) < -1e-18 && Cross(c, d, a) * Cross(c, d, b) < -1e-18;

            var ring = f.loops[0].ToList();
            if (f.loops.Count == 1 && ring.Select((p, i) => Cross(p, ring[(i + 1) % ring.Count], ring[(i + 2) % ring.Count])).All(c => c >= -1e-12))
            {
                yield return ring;
                yield break;
            }

            var holes = f.loops.Skip(1).Select(h => h.ToList()).ToList();
            while (holes.Count > 0)
            {
                var edges = holes.Prepend(ring).SelectMany(l => l.Select((p, i) => (p, q: l[(i + 1) % l.Count]))).ToList();
                var (hole, hi, ri) = (from h in holes from i in Enumerable.Range(0, h.Count) from j in Enumerable.Range(0, ring.Count)
                                      where !edges.Any(e => Crosses(h[i], ring[j], e.p, e.q))
                                      orderby h[i].DistanceTo(ring[j]) select (h, i, j)).First();
                var joined = hole.Skip(hi).Concat(hole.Take(hi)).ToList();
                joined.Add(hole[hi]);
                joined.Add(ring[ri]);
                ring.InsertRange(ri + 1, joined);
                holes.Remove(hole);
            }

            while (ring.Count > 3)
            {
                int n = ring.Count, ear = 0;
                for (int i = 0; i < n; i++)
                {
                    XYZ a = ring[(i + n - 1) % n], b = ring[i], c = ring[(i + 1) % n];
                    if (Cross(a, b, c) > 1e-12 && !ring.Any(p => !p.IsAlmostEqualTo(a) && !p.IsAlmostEqualTo(b) && !p.IsAlmostEqualTo(c) &&
                                                                 Cross(a, b, p) >= 0 && Cross(b, c, p) >= 0 && Cross(c, a, p) >= 0)) { ear = i; break; }
                }
                yield return new List<XYZ> { ring[(ear + n - 1) % n], ring[ear], ring[(ear + 1) % n] };
                ring.RemoveAt(ear);
            }
            yield return ring;
        }
    }
}
