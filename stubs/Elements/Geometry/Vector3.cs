// Stand-in for the Elements geometry library: a 3D vector/point and the number helper on double.
using System;

namespace Elements.Geometry
{
    public struct Vector3 : IEquatable<Vector3>
    {
        public const double EPSILON = 1e-5;

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        /// <summary>
        /// This stub accepts NaN components, unlike Elements, whose constructor throws when a
        /// component is NaN.
        /// </summary>
        public Vector3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 Origin => new Vector3(0, 0, 0);
        public static Vector3 ZAxis => new Vector3(0, 0, 1);

        public double Length() => Math.Sqrt(Dot(this));

        public double Dot(Vector3 v) => X * v.X + Y * v.Y + Z * v.Z;

        public Vector3 Cross(Vector3 v) => new Vector3(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);

        public Vector3 Negate() => new Vector3(-X, -Y, -Z);

        /// <summary>Unit vector in this direction; the zero vector stays zero.</summary>
        public Vector3 Unitized()
        {
            var length = Length();
            return length == 0 ? this : this / length;
        }

        public double DistanceTo(Vector3 v) => (v - this).Length();

        public bool IsAlmostEqualTo(Vector3 v, double tolerance = EPSILON) => DistanceTo(v) <= tolerance;

        /// <summary>The closest point on the line segment, clamped to its ends.</summary>
        public Vector3 ClosestPointOn(Line line)
        {
            var t = line.GetParameterAt(this);
            return line.PointAt(Math.Max(0, Math.Min(1, t)));
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator *(Vector3 v, double s) => new Vector3(v.X * s, v.Y * s, v.Z * s);
        public static Vector3 operator /(Vector3 v, double s) => new Vector3(v.X / s, v.Y / s, v.Z / s);
        public static bool operator ==(Vector3 a, Vector3 b) => a.Equals(b);
        public static bool operator !=(Vector3 a, Vector3 b) => !a.Equals(b);

        public bool Equals(Vector3 v) => X == v.X && Y == v.Y && Z == v.Z;
        public override bool Equals(object obj) => obj is Vector3 v && Equals(v);
        public override int GetHashCode() => ((17 * 23 + X.GetHashCode()) * 23 + Y.GetHashCode()) * 23 + Z.GetHashCode();
        public override string ToString() => $"X:{X}, Y:{Y}, Z:{Z}";
    }

    public static class NumberExtensions
    {
        public static bool ApproximatelyEquals(this double a, double b, double tolerance = Vector3.EPSILON) => Math.Abs(a - b) <= tolerance;
    }
}
