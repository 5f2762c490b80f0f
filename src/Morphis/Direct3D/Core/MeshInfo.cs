/*
 * Pairs an Elements mesh with the one colour DrawingServer gives all its vertices in face buffers.
 */
using Elements.Geometry;

namespace RalveZo.Morphis.Direct3D.Core
{
    public class MeshInfo
    {
        public readonly Elements.Geometry.Mesh Mesh;
        public readonly System.Windows.Media.Color Color;

        public MeshInfo(Elements.Geometry.Mesh mesh, System.Windows.Media.Color color)
        {
            Mesh = mesh;
            Color = color;
        }
    }
}
