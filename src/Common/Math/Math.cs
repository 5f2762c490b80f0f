namespace RalveZo.Common.Math
{
    /// <summary>
    /// Angle conversion and tolerant comparisons of doubles.
    /// </summary>
    public static class Math
    {
        public static double Angle2Rads(double degrees) => degrees * System.Math.PI / 180.0;

        public static bool IsAlmostZero(this double value, double tolerance) => System.Math.Abs(value) < tolerance;

        public static bool IsAlmostEqual(this double value, double other, double tolerance) => System.Math.Abs(value - other) < tolerance;
    }
}
