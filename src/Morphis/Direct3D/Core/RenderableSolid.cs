using Elements.Geometry.Solids;

namespace RalveZo.Morphis.Direct3D.Core
{
    /// <summary>
    /// A solid of the geometry library with the color its faces are drawn in.
    /// </summary>
    public class RenderableSolid
    {
        public Solid Solid { get; set; }

        /// <summary>
        /// An alpha below 255 puts the solid into the transparent pass.
        /// </summary>
        public System.Windows.Media.Color Color { get; set; }

        public RenderableSolid(Solid solid)
        {
            Solid = solid;
        }
    }
}
