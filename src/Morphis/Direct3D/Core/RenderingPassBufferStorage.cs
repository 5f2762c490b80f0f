using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.DirectContext3D;
using Elements.Geometry;

namespace RalveZo.Morphis.Direct3D.Core
{
    /// <summary>
    /// What one rendering pass draws: the meshes or edge points gathered with their counts, and the
    /// vertex and index buffers, format and effect built from them.
    /// </summary>
    public class RenderingPassBufferStorage : IDisposable
    {
        public DisplayStyle DisplayStyle { get; set; }
        public List<MeshInfo> Meshes { get; } = new List<MeshInfo>();
        public List<IList<Vector3>> EdgeXYZs { get; } = new List<IList<Vector3>>();
        public int PrimitiveCount { get; set; }
        public int VertexBufferCount { get; set; }
        public int IndexBufferCount { get; set; }
        public VertexFormatBits FormatBits { get; set; }
        public VertexBuffer VertexBuffer { get; set; }
        public IndexBuffer IndexBuffer { get; set; }
        public VertexFormat VertexFormat { get; set; }
        public EffectInstance EffectInstance { get; set; }

        public RenderingPassBufferStorage(DisplayStyle displayStyle)
        {
            DisplayStyle = displayStyle;
        }

        /// <summary>
        /// Releases the buffers, format and effect that Revit holds for this pass.
        /// </summary>
        public void Dispose()
        {
            VertexBuffer?.Dispose();
            IndexBuffer?.Dispose();
            VertexFormat?.Dispose();
            EffectInstance?.Dispose();
        }
    }
}
