namespace RalveZo.Morphis.Direct3D.Core
{
    /// <summary>
    /// A line of the geometry library to be drawn as an edge, with its color.
    /// </summary>
    public class RenderableLine
    {
        public Elements.Geometry.Line Line { get; set; }
        public System.Windows.Media.Color Color { get; set; }

        public RenderableLine(Elements.Geometry.Line line, System.Windows.Media.Color color)
        {
            Line = line;
            Color = color;
        }
    }
}
