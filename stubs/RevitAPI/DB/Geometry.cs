// Stand-in for the Revit API geometry (Autodesk.Revit.DB): points, vectors, curves, planes, transforms, boxes and planar-faced solids, computed for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class XYZ
    {
        public XYZ() { }
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public double this[int i] => i == 0 ? X : i == 1 ? Y : Z;
        public static XYZ Zero => new XYZ(0, 0, 0);
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);
        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator -(XYZ a) => new XYZ(-a.X, -a.Y, -a.Z);
        public static XYZ operator *(XYZ a, double d) => new XYZ(a.X * d, a.Y * d, a.Z * d);
        public static XYZ operator *(double d, XYZ a) => a * d;
        public static XYZ operator /(XYZ a, double d) => new XYZ(a.X / d, a.Y / d, a.Z / d);
        public XYZ Add(XYZ source) => this + source;
        public XYZ Multiply(double value) => this * value;
        public XYZ Negate() => -this;
        public double GetLength() => Math.Sqrt(DotProduct(this));
        public XYZ Normalize() { var l = GetLength(); return l == 0 ? Zero : this / l; }
        public double DotProduct(XYZ source) => X * source.X + Y * source.Y + Z * source.Z;
        public XYZ CrossProduct(XYZ s) => new XYZ(Y * s.Z - Z * s.Y, Z * s.X - X * s.Z, X * s.Y - Y * s.X);
        public double TripleProduct(XYZ middle, XYZ right) => DotProduct(middle.CrossProduct(right));
        public double DistanceTo(XYZ source) => (this - source).GetLength();
        public double AngleTo(XYZ source)
        {
            var l = GetLength() * source.GetLength();
            return l == 0 ? 0 : Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(source) / l)));
        }
        public bool IsAlmostEqualTo(XYZ source) => IsAlmostEqualTo(source, 1e-9);
        public bool IsAlmostEqualTo(XYZ source, double tolerance) => DistanceTo(source) <= tolerance;
        public override string ToString() => $"({X:F9}, {Y:F9}, {Z:F9})";
    }

    public partial class UV
    {
        public UV(double u, double v) { U = u; V = v; }
        public double U { get; }
        public double V { get; }
        public static UV operator +(UV a, UV b) => new UV(a.U + b.U, a.V + b.V);
        public static UV operator -(UV a, UV b) => new UV(a.U - b.U, a.V - b.V);
        public static UV operator *(UV a, double d) => new UV(a.U * d, a.V * d);
        public static UV operator /(UV a, double d) => new UV(a.U / d, a.V / d);
        public double GetLength() => Math.Sqrt(U * U + V * V);
        public double DotProduct(UV source) => U * source.U + V * source.V;
        public double DistanceTo(UV source) => (this - source).GetLength();
        public override string ToString() => $"({U:F9}, {V:F9})";
    }

    public partial class Transform
    {
        public Transform() { }
        public Transform(Transform source) { Origin = source.Origin; BasisX = source.BasisX; BasisY = source.BasisY; BasisZ = source.BasisZ; }
        public XYZ Origin { get; set; } = XYZ.Zero;
        public XYZ BasisX { get; set; } = XYZ.BasisX;
        public XYZ BasisY { get; set; } = XYZ.BasisY;
        public XYZ BasisZ { get; set; } = XYZ.BasisZ;
        public static Transform Identity => new Transform();
        public void set_Basis(int i, XYZ value) { if (i == 0) BasisX = value; else if (i == 1) BasisY = value; else BasisZ = value; }
        public XYZ OfPoint(XYZ point) => Origin + OfVector(point);
        public XYZ OfVector(XYZ vec) => BasisX * vec.X + BasisY * vec.Y + BasisZ * vec.Z;
        public double Determinant => BasisX.TripleProduct(BasisY, BasisZ);
        public Transform Multiply(Transform right) =>
            new Transform { Origin = OfPoint(right.Origin), BasisX = OfVector(right.BasisX), BasisY = OfVector(right.BasisY), BasisZ = OfVector(right.BasisZ) };
        public Transform Inverse
        {
            get
            {
                var d = Determinant;
                var r0 = BasisY.CrossProduct(BasisZ) / d;
                var r1 = BasisZ.CrossProduct(BasisX) / d;
                var r2 = BasisX.CrossProduct(BasisY) / d;
                var inv = new Transform { BasisX = new XYZ(r0.X, r1.X, r2.X), BasisY = new XYZ(r0.Y, r1.Y, r2.Y), BasisZ = new XYZ(r0.Z, r1.Z, r2.Z) };
                inv.Origin = -inv.OfVector(Origin);
                return inv;
            }
        }
        public static Transform CreateTranslation(XYZ vector) => new Transform { Origin = vector };
        public static Transform CreateRotation(XYZ axis, double angle) => CreateRotationAtPoint(axis, angle, XYZ.Zero);
        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
        {
            var k = axis.Normalize();
            double c = Math.Cos(angle), s = Math.Sin(angle);
            XYZ R(XYZ v) => v * c + k.CrossProduct(v) * s + k * (k.DotProduct(v) * (1 - c));
            var t = new Transform { BasisX = R(XYZ.BasisX), BasisY = R(XYZ.BasisY), BasisZ = R(XYZ.BasisZ) };
            t.Origin = origin - t.OfVector(origin);
            return t;
        }
    }

    public abstract partial class GeometryObject
    {
        public int Id { get; internal set; }
    }

    public abstract partial class Surface : GeometryObject
    {
        public abstract void Project(XYZ point, out UV uv, out double distance);
    }

    public partial class Plane : Surface
    {
        public XYZ Origin { get; private set; }
        public XYZ Normal { get; private set; }
        public XYZ XVec { get; private set; }
        public XYZ YVec { get; private set; }
        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin)
        {
            var n = normal.Normalize();
            var x = Math.Abs(n.Z) > 1 - 1e-9 ? XYZ.BasisX : XYZ.BasisZ.CrossProduct(n).Normalize();
            return new Plane { Origin = origin, Normal = n, XVec = x, YVec = n.CrossProduct(x) };
        }
        public static Plane CreateByOriginAndBasis(XYZ origin, XYZ basisX, XYZ basisY) =>
            new Plane { Origin = origin, XVec = basisX.Normalize(), YVec = basisY.Normalize(), Normal = basisX.CrossProduct(basisY).Normalize() };
        public override void Project(XYZ point, out UV uv, out double distance)
        {
            var d = point - Origin;
            uv = new UV(d.DotProduct(XVec), d.DotProduct(YVec));
            distance = Math.Abs(d.DotProduct(Normal));
        }
    }

    public partial class BoundingBoxXYZ
    {
        public XYZ Min { get; set; } = XYZ.Zero;
        public XYZ Max { get; set; } = XYZ.Zero;
        public Transform Transform { get; set; } = Transform.Identity;
        public bool Enabled { get; set; } = true;
    }

    public partial class BoundingBoxUV
    {
        public BoundingBoxUV(double minU, double minV, double maxU, double maxV) { Min = new UV(minU, minV); Max = new UV(maxU, maxV); }
        public UV Min { get; set; } = new UV(0, 0);
        public UV Max { get; set; } = new UV(0, 0);
    }

    public partial class Outline
    {
        public Outline(XYZ minimumPoint, XYZ maximumPoint) { MinimumPoint = minimumPoint; MaximumPoint = maximumPoint; }
        public XYZ MinimumPoint { get; set; }
        public XYZ MaximumPoint { get; set; }
    }

    public partial class IntersectionResult
    {
        public XYZ XYZPoint { get; internal set; }
        public UV UVPoint { get; internal set; }
        public double Parameter { get; internal set; }
        public double Distance { get; internal set; }
    }

    public partial class IntersectionResultArray
    {
        internal readonly List<IntersectionResult> items = new List<IntersectionResult>();
        public int Size => items.Count;
        public IntersectionResult this[int index] => items[index];
    }

    /// <summary>Parametric curve; subclasses give the point and derivatives at a raw parameter.</summary>
    public abstract partial class Curve : GeometryObject
    {
        internal double t0, t1;
        public bool IsBound { get; internal set; } = true;
        public Reference Reference { get; internal set; }
        internal abstract XYZ At(double t);
        internal abstract XYZ D1(double t);
        internal abstract XYZ D2(double t);
        internal abstract Curve Copy();
        public abstract Curve CreateTransformed(Transform transform);
        public abstract Curve CreateOffset(double offsetDist, XYZ referenceVector);
        public abstract Curve CreateReversed();
        public abstract double Length { get; }
        public XYZ GetEndPoint(int index)
        {
            if (!IsBound) throw new Exceptions.InvalidOperationException("The curve is unbound.");
            return At(index == 0 ? t0 : t1);
        }
        double Raw(double parameter, bool normalized) => normalized ? t0 + parameter * (t1 - t0) : parameter;
        public XYZ Evaluate(double parameter, bool normalized) => At(Raw(parameter, normalized));
        public Transform ComputeDerivatives(double parameter, bool normalized)
        {
            var t = Raw(parameter, normalized);
            var s = normalized ? t1 - t0 : 1;
            XYZ d1 = D1(t) * s, d2 = D2(t) * (s * s);
            return new Transform { Origin = At(t), BasisX = d1, BasisY = d2, BasisZ = d1.CrossProduct(d2).Normalize() };
        }
        public virtual IList<XYZ> Tessellate() => new List<XYZ> { At(t0), At(t1) };
        public Curve Clone() => Copy();
        public abstract IntersectionResult Project(XYZ point);
        public double Distance(XYZ point) => Project(point).Distance;

        public SetComparisonResult Intersect(Curve curve, out IntersectionResultArray resultArray)
        {
            resultArray = null;
            // Intersections are found between straight segments. A bound arc is replaced by the
            // chords of its tessellation, and an unbound line by a segment reaching 1e6 either
            // side of its origin. As a result, crossing points on an arc lie on its chords, and
            // crossings farther out along an unbound line are missed. Revit intersects the true,
            // unlimited curves.
            var a = Segments(); var b = curve.Segments();
            var found = new IntersectionResultArray();
            foreach (var (p, q) in a)
                foreach (var (r, s) in b)
                {
                    var d1 = q - p; var d2 = s - r; var n = d1.CrossProduct(d2);
                    if (n.GetLength() <= 1e-9 * d1.GetLength() * d2.GetLength())
                    {
                        if ((r - p).CrossProduct(d1).GetLength() > 1e-9 * d1.GetLength()) continue;
                        double u0 = (r - p).DotProduct(d1) / d1.DotProduct(d1), u1 = (s - p).DotProduct(d1) / d1.DotProduct(d1);
                        double lo = Math.Min(u0, u1), hi = Math.Max(u0, u1);
                        if (hi < -1e-9 || lo > 1 + 1e-9) continue;
                        if (Math.Abs(lo) < 1e-9 && Math.Abs(hi - 1) < 1e-9) return SetComparisonResult.Equal;
                        if (lo >= -1e-9 && hi <= 1 + 1e-9) return SetComparisonResult.Superset;
                        if (lo <= 1e-9 && hi >= 1 - 1e-9) return SetComparisonResult.Subset;
                        return SetComparisonResult.Overlap;
                    }
                    var w = r - p;
                    var ta = w.CrossProduct(d2).DotProduct(n) / n.DotProduct(n);
                    var tb = w.CrossProduct(d1).DotProduct(n) / n.DotProduct(n);
                    var pa = p + d1 * ta;
                    if (ta < -1e-9 || ta > 1 + 1e-9 || tb < -1e-9 || tb > 1 + 1e-9 || pa.DistanceTo(r + d2 * tb) > 1e-6) continue;
                    if (!found.items.Any(x => x.XYZPoint.IsAlmostEqualTo(pa, 1e-6)))
                        found.items.Add(new IntersectionResult { XYZPoint = pa, Parameter = Project(pa).Parameter, UVPoint = new UV(Project(pa).Parameter, curve.Project(pa).Parameter) });
                }
            if (found.Size == 0) return SetComparisonResult.Disjoint;
            resultArray = found;
            return SetComparisonResult.Overlap;
        }

        internal IEnumerable<(XYZ, XYZ)> Segments()
        {
            if (!IsBound) { var o = At(0); var d = D1(0).Normalize() * 1e6; return new[] { (o - d, o + d) }; }
            var pts = Tessellate();
            return pts.Zip(pts.Skip(1), (p, q) => (p, q));
        }
    }

    public partial class Line : Curve
    {
        public XYZ Origin { get; private set; }
        public XYZ Direction { get; private set; }
        internal static Line Make(XYZ origin, XYZ direction, double t0, double t1, bool bound) =>
            new Line { Origin = origin, Direction = direction.Normalize(), t0 = t0, t1 = t1, IsBound = bound };
        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            var len = endpoint1.DistanceTo(endpoint2);
            if (len < 1.0 / 384) throw new Exceptions.ArgumentsInconsistentException("The line is shorter than the shortest line the document allows.");
            return Make(endpoint1, endpoint2 - endpoint1, 0, len, true);
        }
        public static Line CreateUnbound(XYZ origin, XYZ direction) => Make(origin, direction, 0, 0, false);
        internal override XYZ At(double t) => Origin + Direction * t;
        internal override XYZ D1(double t) => Direction;
        internal override XYZ D2(double t) => XYZ.Zero;
        internal override Curve Copy() => Make(Origin, Direction, t0, t1, IsBound);
        public override double Length => IsBound ? t1 - t0 : double.PositiveInfinity;
        public override Curve CreateTransformed(Transform transform) =>
            Make(transform.OfPoint(Origin), transform.OfVector(Direction), t0, t1, IsBound);
        public override Curve CreateOffset(double offsetDist, XYZ referenceVector) =>
            Make(Origin + Direction.CrossProduct(referenceVector).Normalize() * offsetDist, Direction, t0, t1, IsBound);
        public override Curve CreateReversed() => Make(At(t1), -Direction, 0, t1 - t0, IsBound);
        public override IntersectionResult Project(XYZ point)
        {
            var t = (point - Origin).DotProduct(Direction);
            if (IsBound) t = Math.Max(t0, Math.Min(t1, t));
            var p = At(t);
            return new IntersectionResult { XYZPoint = p, Parameter = t, Distance = p.DistanceTo(point) };
        }
    }

    public partial class Arc : Curve
    {
        public XYZ Center { get; private set; }
        public double Radius { get; private set; }
        public XYZ XDirection { get; private set; }
        public XYZ YDirection { get; private set; }
        public XYZ Normal => XDirection.CrossProduct(YDirection);
        internal static Arc Make(XYZ center, double radius, XYZ x, XYZ y, double a0, double a1) =>
            new Arc { Center = center, Radius = radius, XDirection = x.Normalize(), YDirection = y.Normalize(), t0 = a0, t1 = a1 };
        public static Arc Create(Plane plane, double radius, double startAngle, double endAngle)
        {
            if (radius <= 0 || endAngle <= startAngle) throw new Exceptions.ArgumentException("The radius must be positive and endAngle greater than startAngle.");
            return Make(plane.Origin, radius, plane.XVec, plane.YVec, startAngle, endAngle);
        }
        internal override XYZ At(double a) => Center + (XDirection * Math.Cos(a) + YDirection * Math.Sin(a)) * Radius;
        internal override XYZ D1(double a) => (XDirection * -Math.Sin(a) + YDirection * Math.Cos(a)) * Radius;
        internal override XYZ D2(double a) => (XDirection * Math.Cos(a) + YDirection * Math.Sin(a)) * -Radius;
        internal override Curve Copy() => Make(Center, Radius, XDirection, YDirection, t0, t1);
        public override double Length => Radius * (t1 - t0);
        public override Curve CreateTransformed(Transform transform)
        {
            var x = transform.OfVector(XDirection);
            return Make(transform.OfPoint(Center), Radius * x.GetLength(), x, transform.OfVector(YDirection), t0, t1);
        }
        public override Curve CreateOffset(double offsetDist, XYZ referenceVector) =>
            Make(Center, Radius + (referenceVector.DotProduct(Normal) >= 0 ? offsetDist : -offsetDist), XDirection, YDirection, t0, t1);
        public override Curve CreateReversed() => Make(Center, Radius, XDirection, -YDirection, -t1, -t0);
        public override IList<XYZ> Tessellate()
        {
            var n = Math.Max(2, (int)Math.Ceiling((t1 - t0) / (Math.PI / 24)));
            return Enumerable.Range(0, n + 1).Select(i => At(t0 + (t1 - t0) * i / n)).ToList();
        }
        public override IntersectionResult Project(XYZ point)
        {
            var d = point - Center;
            var a = Math.Atan2(d.DotProduct(YDirection), d.DotProduct(XDirection));
            while (a < t0) a += 2 * Math.PI;
            while (a > t0 + 2 * Math.PI) a -= 2 * Math.PI;
            if (a > t1) a = At(t0).DistanceTo(point) < At(t1).DistanceTo(point) ? t0 : t1;
            var p = At(a);
            return new IntersectionResult { XYZPoint = p, Parameter = a, Distance = p.DistanceTo(point) };
        }
    }

    public partial class CurveArray : IEnumerable
    {
        internal readonly List<Curve> items = new List<Curve>();
        public int Size => items.Count;
        public void Append(Curve item) => items.Add(item);
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public partial class CurveLoop : IEnumerable<Curve>
    {
        internal List<Curve> curves = new List<Curve>();
        public static CurveLoop Create(IList<Curve> curves)
        {
            var loop = new CurveLoop();
            foreach (var c in curves) loop.Append(c);
            return loop;
        }
        public static CurveLoop CreateViaCopy(CurveLoop original) => Create(original.curves.Select(c => c.Clone()).ToList());
        /// <summary>Each curve moved by the distance to the right of its direction about the normal; neighbouring lines meet again where their offsets cross.</summary>
        public static CurveLoop CreateViaOffset(CurveLoop original, double offsetDist, XYZ normal)
        {
            var off = original.curves.Select(c => c.CreateOffset(offsetDist, normal)).ToList();
            int n = off.Count;
            var closed = !original.IsOpen();
            var pts = new XYZ[n + 1];
            for (int i = 0; i <= n; i++)
            {
                if (!closed && (i == 0 || i == n)) { pts[i] = i == 0 ? off[0].GetEndPoint(0) : off[n - 1].GetEndPoint(1); continue; }
                Curve a = off[(i - 1 + n) % n], b = off[i % n];
                XYZ ea = a.GetEndPoint(1), sb = b.GetEndPoint(0);
                if (ea.IsAlmostEqualTo(sb, 1e-9)) pts[i] = ea;
                else if (a is Line la && b is Line lb)
                {
                    var cross = la.Direction.CrossProduct(lb.Direction);
                    pts[i] = la.Origin + la.Direction * ((lb.Origin - la.Origin).CrossProduct(lb.Direction).DotProduct(cross) / cross.DotProduct(cross));
                }
                else throw new Exceptions.InvalidOperationException("The curve loop cannot be offset: an arc meets a curve at a corner.");
            }
            return Create(off.Select((c, i) => c is Line ? Line.CreateBound(pts[i], pts[i + 1]) : c).ToList());
        }

        public void Append(Curve curve)
        {
            if (curves.Count > 0 && !curves[curves.Count - 1].GetEndPoint(1).IsAlmostEqualTo(curve.GetEndPoint(0), 1e-6))
                throw new Exceptions.ArgumentException("The curves do not form a contiguous curve loop.");
            curves.Add(curve);
        }
        public int NumberOfCurves() => curves.Count;
        public bool IsOpen() => curves.Count == 0 || !curves[curves.Count - 1].GetEndPoint(1).IsAlmostEqualTo(curves[0].GetEndPoint(0), 1e-6);
        internal List<XYZ> Points() => curves.SelectMany(c => { var t = c.Tessellate(); return t.Take(t.Count - 1); }).ToList();
        public bool IsCounterclockwise(XYZ normal) => GeometryMath.Newell(Points()).DotProduct(normal) > 0;
        public void Transform(Transform transform) => curves = curves.Select(c => c.CreateTransformed(transform)).ToList();
        public IEnumerator<Curve> GetEnumerator() => curves.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class Options
    {
        public bool ComputeReferences { get; set; }
        public bool IncludeNonVisibleObjects { get; set; }
        public View View { get; set; }
    }

    public partial class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        internal readonly List<GeometryObject> items;
        internal GeometryElement(IEnumerable<GeometryObject> objects) { items = objects.ToList(); }
        public IEnumerator<GeometryObject> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class GeometryInstance : GeometryObject
    {
        internal GeometryElement symbol;
        public Transform Transform { get; internal set; } = Transform.Identity;
        /// <summary>
        /// Only solids and curves are moved into the instance's coordinates. Any other geometry
        /// object, including a nested instance, is returned as it stands in the symbol. Revit, by
        /// contrast, gives all instance geometry transformed.
        /// </summary>
        public GeometryElement GetInstanceGeometry() => new GeometryElement(symbol.Select(g =>
            g is Solid s ? SolidUtils.CreateTransformed(s, Transform) : g is Curve c ? c.CreateTransformed(Transform) : g));
    }

    public abstract partial class Face : GeometryObject
    {
        public Reference Reference { get; internal set; }
        public abstract XYZ Evaluate(UV point);
        public abstract XYZ ComputeNormal(UV point);
        public abstract BoundingBoxUV GetBoundingBox();
        public abstract IntersectionResult Project(XYZ point);
        public abstract Surface GetSurface();
        public abstract IList<CurveLoop> GetEdgesAsCurveLoops();
        public abstract bool IsInside(UV point);
        public abstract double Area { get; }
    }

    /// <summary>Planar polygon face: loops[0] is the outer loop, counter-clockwise about the normal; others are holes.</summary>
    public partial class PlanarFace : Face
    {
        internal readonly List<List<XYZ>> loops;
        internal PlanarFace(List<List<XYZ>> loops)
        {
            this.loops = loops;
            FaceNormal = GeometryMath.Newell(loops[0]).Normalize();
            Origin = loops[0][0];
            XVector = (loops[0][1] - loops[0][0]).Normalize();
            YVector = FaceNormal.CrossProduct(XVector);
        }
        public XYZ Origin { get; }
        public XYZ XVector { get; }
        public XYZ YVector { get; }
        public XYZ FaceNormal { get; }
        UV ToUV(XYZ p) => new UV((p - Origin).DotProduct(XVector), (p - Origin).DotProduct(YVector));
        public override XYZ Evaluate(UV point) => Origin + XVector * point.U + YVector * point.V;
        public override XYZ ComputeNormal(UV point) => FaceNormal;
        public override BoundingBoxUV GetBoundingBox()
        {
            var uv = loops[0].Select(ToUV).ToList();
            return new BoundingBoxUV(uv.Min(p => p.U), uv.Min(p => p.V), uv.Max(p => p.U), uv.Max(p => p.V));
        }
        public override bool IsInside(UV point) =>
            GeometryMath.InPolygon(point, loops[0].Select(ToUV).ToList()) && !loops.Skip(1).Any(h => GeometryMath.InPolygon(point, h.Select(ToUV).ToList(), -1e-9));
        public override IntersectionResult Project(XYZ point)
        {
            var uv = ToUV(point);
            if (!IsInside(uv)) return null;
            var p = Evaluate(uv);
            return new IntersectionResult { XYZPoint = p, UVPoint = uv, Distance = p.DistanceTo(point) };
        }
        public override Surface GetSurface() => Plane.CreateByOriginAndBasis(Origin, XVector, YVector);
        public override IList<CurveLoop> GetEdgesAsCurveLoops() => loops.Select(GeometryMath.Loop).ToList();
        public override double Area => loops.Sum(l => GeometryMath.Newell(l).DotProduct(FaceNormal)) / 2;
        internal XYZ Centroid()
        {
            XYZ sum = XYZ.Zero; double area = 0;
            foreach (var l in loops)
                for (int i = 1; i + 1 < l.Count; i++)
                {
                    var a = (l[i] - l[0]).CrossProduct(l[i + 1] - l[0]).DotProduct(FaceNormal) / 2;
                    sum += (l[0] + l[i] + l[i + 1]) / 3 * a; area += a;
                }
            return sum / area;
        }
    }

    public partial class Edge : GeometryObject
    {
        internal Line curve;
        public Reference Reference { get; internal set; }
        public Curve AsCurve() => curve.Clone();
        public XYZ Evaluate(double param) => curve.Evaluate(param, true);
        public Transform ComputeDerivatives(double param) => curve.ComputeDerivatives(param, true);
    }

    public partial class FaceArray : IEnumerable
    {
        internal readonly List<Face> items;
        internal FaceArray(IEnumerable<Face> faces) { items = faces.ToList(); }
        public int Size => items.Count;

        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public partial class EdgeArray : IEnumerable
    {
        internal readonly List<Edge> items;
        internal EdgeArray(IEnumerable<Edge> edges) { items = edges.ToList(); }

        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    /// <summary>A solid bounded by planar faces (curved profiles are tessellated).</summary>
    public partial class Solid : GeometryObject
    {
        internal readonly List<PlanarFace> faces;
        internal Solid(IEnumerable<PlanarFace> faces) { this.faces = faces.ToList(); }
        public FaceArray Faces => new FaceArray(faces);
        public EdgeArray Edges
        {
            get
            {
                var edges = new List<Edge>();
                foreach (var l in faces.SelectMany(f => f.loops))
                    for (int i = 0; i < l.Count; i++)
                    {
                        XYZ a = l[i], b = l[(i + 1) % l.Count];
                        if (!edges.Any(e => e.curve.GetEndPoint(0).IsAlmostEqualTo(b, 1e-9) && e.curve.GetEndPoint(1).IsAlmostEqualTo(a, 1e-9)))
                            edges.Add(new Edge { curve = Line.Make(a, b - a, 0, a.DistanceTo(b), true) });
                    }
                return new EdgeArray(edges);
            }
        }
        public double Volume => faces.Sum(f => f.Centroid().DotProduct(f.FaceNormal) * f.Area) / 3;
        public XYZ ComputeCentroid()
        {
            XYZ sum = XYZ.Zero; double vol = 0;
            foreach (var f in faces)
                foreach (var l in f.loops)
                    for (int i = 1; i + 1 < l.Count; i++)
                    {
                        var v = l[0].TripleProduct(l[i], l[i + 1]) / 6;
                        sum += (l[0] + l[i] + l[i + 1]) / 4 * v; vol += v;
                    }
            return vol == 0 ? XYZ.Zero : sum / vol;
        }
        public BoundingBoxXYZ GetBoundingBox() => GeometryMath.Box(faces.SelectMany(f => f.loops.SelectMany(l => l)));
    }

    public static partial class GeometryCreationUtilities
    {
        public static Solid CreateExtrusionGeometry(IList<CurveLoop> profileLoops, XYZ extrusionDir, double extrusionDist)
        {
            var h = extrusionDir.Normalize() * extrusionDist;
            if (extrusionDist < 0) { h = -h; extrusionDir = -extrusionDir; }
            if (h.GetLength() < 1e-9) throw new Exceptions.ArgumentException("The extrusion distance must be positive.");
            // The profile loops are not checked for being closed or planar. An open loop is closed
            // by a straight side from its last point back to its first, whereas Revit rejects such
            // profiles.
            var loops = profileLoops.Select((c, i) =>
            {
                var p = c.Points();
                if ((GeometryMath.Newell(p).DotProduct(extrusionDir) > 0) != (i == 0)) p.Reverse();
                return p;
            }).ToList();
            var faces = new List<PlanarFace>
            {
                new PlanarFace(loops.Select(l => Enumerable.Reverse(l).ToList()).ToList()),
                new PlanarFace(loops.Select(l => l.Select(p => p + h).ToList()).ToList())
            };
            foreach (var l in loops)
                for (int i = 0; i < l.Count; i++)
                {
                    XYZ a = l[i], b = l[(i + 1) % l.Count];
                    faces.Add(new PlanarFace(new List<List<XYZ>> { new List<XYZ> { a, b, b + h, a + h } }));
                }
            return new Solid(faces);
        }
    }

    public static partial class SolidUtils
    {
        public static Solid CreateTransformed(Solid solid, Transform transform) =>
            new Solid(solid.faces.Select(f => new PlanarFace(f.loops.Select(l =>
            {
                var p = l.Select(transform.OfPoint).ToList();
                if (transform.Determinant < 0) p.Reverse();
                return p;
            }).ToList())));
    }

    public static partial class BooleanOperationsUtils
    {
        /// <summary>Union of the two solids (the only operation the project asks for).</summary>
        public static Solid ExecuteBooleanOperation(Solid solid0, Solid solid1, BooleanOperationsType booleanType) => SolidUnion.Union(solid0, solid1);
    }

    internal static partial class GeometryMath
    {
        internal static XYZ Newell(IList<XYZ> p)
        {
            double x = 0, y = 0, z = 0;
            for (int i = 0; i < p.Count; i++)
            {
                XYZ a = p[i], b = p[(i + 1) % p.Count];
                x += (a.Y - b.Y) * (a.Z + b.Z); y += (a.Z - b.Z) * (a.X + b.X); z += (a.X - b.X) * (a.Y + b.Y);
            }
            return new XYZ(x, y, z);
        }

        /// <summary>Point in polygon; points within tol of an edge count as inside (negative tol: outside).</summary>
        internal static bool InPolygon(UV p, IList<UV> poly, double tol = 1e-9)
        {
            bool inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
            {
                UV a = poly[i], b = poly[j], ab = b - a;
                var t = Math.Max(0, Math.Min(1, (p - a).DotProduct(ab) / ab.DotProduct(ab)));
                if ((a + ab * t).DistanceTo(p) <= Math.Abs(tol)) return tol > 0;
                if ((a.V > p.V) != (b.V > p.V) && p.U < a.U + (p.V - a.V) * ab.U / ab.V) inside = !inside;
            }
            return inside;
        }

        internal static CurveLoop Loop(IList<XYZ> p) =>
            CurveLoop.Create(p.Select((a, i) => (Curve)Line.Make(a, p[(i + 1) % p.Count] - a, 0, a.DistanceTo(p[(i + 1) % p.Count]), true)).ToList());

        internal static BoundingBoxXYZ Box(IEnumerable<XYZ> points)
        {
            var p = points.ToList();
            if (p.Count == 0) return null;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(p.Min(q => q.X), p.Min(q => q.Y), p.Min(q => q.Z)),
                Max = new XYZ(p.Max(q => q.X), p.Max(q => q.Y), p.Max(q => q.Z))
            };
        }
    }
}
