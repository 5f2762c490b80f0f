// Stand-in for Revit's Autodesk.Revit.DB.DirectContext3D: buffers keep their data in arrays, and DrawContext records what is flushed.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB.ExternalService;

namespace Autodesk.Revit.DB.DirectContext3D
{
    public partial interface IDirectContext3DServer : IExternalServer
    {
        string GetApplicationId();
        string GetSourceId();
        bool UsesHandles();
        bool CanExecute(View view);
        Outline GetBoundingBox(View view);
        bool UseInTransparentPass(View view);
        void RenderScene(View view, DisplayStyle displayStyle);
    }

    public enum PrimitiveType { PointList, LineList, TriangleList }

    public enum VertexFormatBits { Position, PositionColored, PositionNormal, PositionNormalColored }

    public partial class VertexFormat : IDisposable
    {
        // Nothing native is held here to release.
        public void Dispose() { }

        public VertexFormatBits FormatBits { get; }

        public VertexFormat(VertexFormatBits formatBits) { FormatBits = formatBits; }
    }

    public partial class EffectInstance : IDisposable
    {
        // Nothing native is held here to release.
        public void Dispose() { }

        public VertexFormatBits FormatBits { get; }

        public EffectInstance(VertexFormatBits formatBits) { FormatBits = formatBits; }
    }

    public partial class VertexPositionColored
    {
        public XYZ Position { get; }
        public ColorWithTransparency Color { get; }

        public VertexPositionColored(XYZ position, ColorWithTransparency color) { Position = position; Color = color; }

        public static int GetSizeInFloats() => 4;
    }

    public partial class VertexPositionNormalColored
    {
        public XYZ Position { get; }
        public XYZ Normal { get; }
        public ColorWithTransparency Color { get; }

        public VertexPositionNormalColored(XYZ position, XYZ normal, ColorWithTransparency color) { Position = position; Normal = normal; Color = color; }

        public static int GetSizeInFloats() => 7;
    }

    public partial class VertexBuffer : IDisposable
    {
        // Nothing native is held here to release.
        public void Dispose() { }

        private int mappedSize;
        private int written;

        // Host part (not Revit API): the floats written through the streams.
        public float[] Data { get; }

        public VertexBuffer(int sizeInFloats) { Data = new float[sizeInFloats]; }

        public void Map(int sizeInFloats)
        {
            if (sizeInFloats > Data.Length)
                throw new ArgumentException("The mapped size exceeds the buffer size.");
            mappedSize = sizeInFloats;
            written = 0;
        }

        public void Unmap() { mappedSize = 0; }

        public VertexStreamPositionColored GetVertexStreamPositionColored() => new VertexStreamPositionColored(this);

        public VertexStreamPositionNormalColored GetVertexStreamPositionNormalColored() => new VertexStreamPositionNormalColored(this);

        internal void Write(XYZ point)
        {
            Write((float)point.X);
            Write((float)point.Y);
            Write((float)point.Z);
        }

        // A colour takes one float holding its four bytes.
        internal void Write(ColorWithTransparency color)
        {
            uint packed = color.GetRed() | color.GetGreen() << 8 | color.GetBlue() << 16 | color.GetTransparency() << 24;
            Write(BitConverter.ToSingle(BitConverter.GetBytes(packed), 0));
        }

        private void Write(float value)
        {
            if (written >= mappedSize)
                throw new InvalidOperationException("The vertex buffer is not mapped or is full.");
            Data[written++] = value;
        }
    }

    public partial class VertexStreamPositionColored
    {
        private readonly VertexBuffer buffer;

        internal VertexStreamPositionColored(VertexBuffer buffer) { this.buffer = buffer; }

        public void AddVertex(VertexPositionColored vertex)
        {
            buffer.Write(vertex.Position);
            buffer.Write(vertex.Color);
        }
    }

    public partial class VertexStreamPositionNormalColored
    {
        private readonly VertexBuffer buffer;

        internal VertexStreamPositionNormalColored(VertexBuffer buffer) { this.buffer = buffer; }

        public void AddVertex(VertexPositionNormalColored vertex)
        {
            buffer.Write(vertex.Position);
            buffer.Write(vertex.Normal);
            buffer.Write(vertex.Color);
        }
    }

    public partial class IndexTriangle
    {
        public int Index0 { get; }
        public int Index1 { get; }
        public int Index2 { get; }

        public IndexTriangle(int index0, int index1, int index2) { Index0 = index0; Index1 = index1; Index2 = index2; }

        public static int GetSizeInShortInts() => 3;
    }

    public partial class IndexLine
    {
        public int Index0 { get; }
        public int Index1 { get; }

        public IndexLine(int index0, int index1) { Index0 = index0; Index1 = index1; }

        public static int GetSizeInShortInts() => 2;
    }

    public partial class IndexBuffer : IDisposable
    {
        // Nothing native is held here to release.
        public void Dispose() { }

        private int mappedSize;
        private int written;

        // Host part (not Revit API): the indices written through the streams.
        public int[] Data { get; }

        public IndexBuffer(int sizeInShortInts) { Data = new int[sizeInShortInts]; }

        public void Map(int sizeInShortInts)
        {
            if (sizeInShortInts > Data.Length)
                throw new ArgumentException("The mapped size exceeds the buffer size.");
            mappedSize = sizeInShortInts;
            written = 0;
        }

        public void Unmap() { mappedSize = 0; }

        public IndexStreamTriangle GetIndexStreamTriangle() => new IndexStreamTriangle(this);

        public IndexStreamLine GetIndexStreamLine() => new IndexStreamLine(this);

        internal void Write(int index)
        {
            if (written >= mappedSize)
                throw new InvalidOperationException("The index buffer is not mapped or is full.");
            Data[written++] = index;
        }
    }

    public partial class IndexStreamTriangle
    {
        private readonly IndexBuffer buffer;

        internal IndexStreamTriangle(IndexBuffer buffer) { this.buffer = buffer; }

        public void AddTriangle(IndexTriangle triangle)
        {
            buffer.Write(triangle.Index0);
            buffer.Write(triangle.Index1);
            buffer.Write(triangle.Index2);
        }
    }

    public partial class IndexStreamLine
    {
        private readonly IndexBuffer buffer;

        internal IndexStreamLine(IndexBuffer buffer) { this.buffer = buffer; }

        public void AddLine(IndexLine line)
        {
            buffer.Write(line.Index0);
            buffer.Write(line.Index1);
        }
    }

    // Host part (not Revit API): one FlushBuffer call as DrawContext recorded it.
    public partial class FlushedBuffer
    {
        public VertexBuffer VertexBuffer;
        public int VertexCount;
        public IndexBuffer IndexBuffer;
        public int IndexCount;
        public VertexFormat VertexFormat;
        public EffectInstance EffectInstance;
        public PrimitiveType PrimitiveType;
        public int Start;
        public int PrimitiveCount;
        public bool TransparentPass;
    }

    public static partial class DrawContext
    {
        private static bool transparentPass;

        // Host part (not Revit API): what the servers flushed in the last RenderView.
        public static List<FlushedBuffer> Flushed { get; } = new List<FlushedBuffer>();

        public static bool IsTransparentPass() => transparentPass;

        /// <summary>
        /// Unlike Revit, which draws the buffers, this only appends a record, tagged with the pass
        /// in progress.
        /// </summary>
        public static void FlushBuffer(VertexBuffer vertexBuffer, int vertexCount, IndexBuffer indexBuffer, int indexCount,
            VertexFormat vertexFormat, EffectInstance effectInstance, PrimitiveType primitiveType, int start, int primitiveCount)
        {
            Flushed.Add(new FlushedBuffer
            {
                VertexBuffer = vertexBuffer, VertexCount = vertexCount, IndexBuffer = indexBuffer, IndexCount = indexCount,
                VertexFormat = vertexFormat, EffectInstance = effectInstance, PrimitiveType = primitiveType,
                Start = start, PrimitiveCount = primitiveCount, TransparentPass = transparentPass
            });
        }

        // Host part (not Revit API): draws a view through every active DirectContext3D server that can execute in it, opaque pass then transparent pass.
        public static void RenderView(View view, DisplayStyle displayStyle)
        {
            Flushed.Clear();
            var service = (MultiServerService)ExternalServiceRegistry.GetService(ExternalServices.BuiltInExternalServices.DirectContext3DService);
            foreach (Guid id in service.GetActiveServerIds())
            {
                if (!(service.GetServer(id) is IDirectContext3DServer server) || !server.CanExecute(view))
                    continue;
                transparentPass = false;
                server.RenderScene(view, displayStyle);
                if (!server.UseInTransparentPass(view))
                    continue;
                transparentPass = true;
                server.RenderScene(view, displayStyle);
            }
            transparentPass = false;
        }
    }
}
