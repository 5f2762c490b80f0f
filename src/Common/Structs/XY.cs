namespace RalveZo.Common.Structs
{
    /// <summary>
    /// A 2D point or vector, free of any host type.
    /// </summary>
    public struct XY
    {
        public double X { get; }
        public double Y { get; }

        public XY(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
