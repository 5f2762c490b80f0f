using System.Collections.Generic;
using Elements.Geometry;

namespace RalveZo.Morphis.Direct3D.Core
{
    /// <summary>
    /// Something a drawing server can show: a solid for its faces and lines for its edges.
    /// </summary>
    public interface IRenderableDC3D
    {
        RenderableSolid Solid { get; set; }
        IEnumerable<Line> GetLinesForDirectContext3dRender();
    }
}
