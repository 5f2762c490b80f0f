namespace RalveZo.Common.Extensions
{
    public static class DoubleExtensions
    {
        /// <summary>
        /// True when the two values differ by less than one unit in the given decimal place.
        /// </summary>
        public static bool AlmostEquals(this double value, double other, int decimalPlaces = 6) =>
            System.Math.Abs(value - other) < System.Math.Pow(10, -decimalPlaces);
    }
}
