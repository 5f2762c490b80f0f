namespace RalveZo.Morphis.Utilities
{
    /// <summary>
    /// A span of line parameters from Min to Max.
    /// </summary>
    public class Range
    {
        public double Min { get; }
        public double Max { get; }

        public Range(double min, double max)
        {
            Min = min;
            Max = max;
        }
    }
}
