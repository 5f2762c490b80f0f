namespace RalveZo.Morphis.Direct3D.Core
{
    /// <summary>
    /// A line of the geometry library to be drawn as an edge (edges are drawn in one colour, so the given one is not kept).
    /// </summary>
    public class RenderableLine
    {
        public Elements.Geometry.Line Line { get; set; }

        public RenderableLine(Elements.Geometry.Line line, System.Windows.Media.Color color)
        {
            Line = line;
        }
    }
}
