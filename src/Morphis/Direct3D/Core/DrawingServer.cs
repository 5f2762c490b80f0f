/*
 * Implements a Revit DirectContext3D server that draws lines and solids supplied by subclasses
 * through PrepareLines, PrepareSolids and PrepareHighlightSolids. Revit calls RenderScene for each
 * pass. When NeedsRefresh is set, CreateBufferStorageForElement turns lines into an edge buffer
 * and splits solids by alpha into an opaque and a transparent face buffer. ProcessEdges and
 * ProcessFaces then pack these into mapped vertex and index buffers. Highlight solids go into a
 * separate flat-colour buffer, rebuilt on every frame in edit mode or while selecting an array
 * orientation. Each buffer's vertex and primitive counts must be summed before the Process methods
 * size the GPU buffers from them.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.DirectContext3D;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.UI;
using Elements.Geometry;
using RalveZo.Morphis.State;
using RalveZo.Morphis.Utilities;
using RalveZo.Revit.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Color = System.Windows.Media.Color;

namespace RalveZo.Morphis.Direct3D.Core
{
    public class DrawingServer : IDirectContext3DServer
    {
        /// <summary>
        /// The server guid.
        /// </summary>
        private readonly Guid guid;
        /// <summary>
        /// The buffer storage for element rendering.
        /// </summary>
        private RenderingPassBufferStorage edgeBufferStorage;
        /// <summary>
        /// The buffer storage for element rendering.
        /// </summary>
        private RenderingPassBufferStorage faceBufferStorage;
        /// <summary>
        /// The flag if Revit need to refresh.
        /// </summary>
        public bool NeedsRefresh { get; set; } = true;
        /// <summary>
        /// The transparent buffer storage for element rendering.
        /// </summary>
        private RenderingPassBufferStorage faceBufferStorageTransparent;

        /// <summary>
        /// Holds highlight solids in FlatColors style; it is rebuilt on each frame by
        /// CreateBufferStorageForHighlights and drawn only under the conditions that rebuild it.
        /// </summary>
        private RenderingPassBufferStorage faceBufferStorageTransparentFlat;

        public UIApplication UIApp { get; set; }

        /// <summary>
        /// When true, RenderScene rebuilds and draws the highlight buffer on every frame.
        /// </summary>
        public bool IsInEditMode { get; set; }

        public DrawingServer(UIApplication uiapp)
        {
            // A fresh id per instance lets several servers be registered and active side by side,
            // and lets DrawingServerHost find this one again to remove it.
            this.guid = Guid.NewGuid();

            this.UIApp = uiapp;
        }

        public Guid GetServerId()
        {
            return this.guid;
        }

        public string GetVendorId() { return "VNDR"; }

        /// <summary>
        /// Get the service id (registered with Revit). This should be one of the built-in services.
        /// </summary>
        /// <returns> Return BuiltInExternalServices.DirectContext3DService.</returns>
        public ExternalServiceId GetServiceId()
        {
            return ExternalServices.BuiltInExternalServices.DirectContext3DService;
        }

        public virtual string GetName()
        {
            return "";
        }

        public virtual string GetDescription()
        {
            return "";
        }

        public string GetApplicationId()
        {
            return "";
        }

        public string GetSourceId()
        {
            return "";
        }

        public bool UsesHandles()
        {
            return false;
        }

        /// <summary>
        /// Limits drawing to views whose document is the active document; subclasses may widen
        /// this.
        /// </summary>
        public virtual bool CanExecute(View view)
        {
            if (!Equals(view.Document, UIApp.ActiveUIDocument.Document))
                return false;

            return true;
        }

        public virtual Outline GetBoundingBox(View view)
        {
            return null;
        }

        /// <summary>
        /// Returning true makes Revit call RenderScene in its transparent pass as well, which is
        /// where faceBufferStorageTransparent is drawn.
        /// </summary>
        public bool UseInTransparentPass(View view)
        {
            return true;
        }

        public virtual void RenderScene(View view, DisplayStyle displayStyle)
        {
            try
            {
                // NeedsRefresh is true from construction, so the first frame always builds the
                // edge and face buffers before they are read below.
                if (NeedsRefresh)
                    CreateBufferStorageForElement(displayStyle, view);

                if (IsInEditMode)
                    // the creation procedure for highlight item is separted from the major buffer,
                    // so that they can be re-cacluated on draging
                    CreateBufferStorageForHighlights(view);

                if (MorphisState.Current == AppState.SelectingArrayOrientation)
                    CreateBufferStorageForArrayOrientationSelectionGeometry(view);

                // Opaque solids are drawn in the normal pass, and solids with alpha below 255 in
                // the transparent pass.
                RenderingPassBufferStorage bufferStorage = DrawContext.IsTransparentPass() ? this.faceBufferStorageTransparent : this.faceBufferStorage;
                // Faces are skipped in Wireframe. A buffer with no triangles is also skipped,
                // which covers the case where a Process method returned before creating GPU
                // buffers.
                if (displayStyle != DisplayStyle.Wireframe
                    && bufferStorage.PrimitiveCount > 0)
                {
                    DrawContext.FlushBuffer(
                                bufferStorage.VertexBuffer,
                                bufferStorage.VertexBufferCount,
                                bufferStorage.IndexBuffer,
                                bufferStorage.IndexBufferCount,
                                bufferStorage.VertexFormat,
                                bufferStorage.EffectInstance,
                                PrimitiveType.TriangleList,
                                0,
                                bufferStorage.PrimitiveCount);
                }

                // Edges are drawn in every style except Shading, and in whichever pass is current.
                if (displayStyle != DisplayStyle.Shading
                    && edgeBufferStorage.PrimitiveCount > 0)
                {
                    DrawContext.FlushBuffer(
                        edgeBufferStorage.VertexBuffer,
                        edgeBufferStorage.VertexBufferCount,
                        edgeBufferStorage.IndexBuffer,
                        edgeBufferStorage.IndexBufferCount,
                        edgeBufferStorage.VertexFormat,
                        edgeBufferStorage.EffectInstance,
                        PrimitiveType.LineList,
                        0,
                        edgeBufferStorage.PrimitiveCount);

                }

                // The flat buffer is read only under the same conditions that rebuilt it at the
                // top of this method.
                if (IsInEditMode
                    || MorphisState.Current == AppState.SelectingArrayOrientation)
                    // already transparent provided, so draw it every time, although the triangles are regenerated each frame when draging.
                    // be flat mode to avoid iteration with original neighbour semi-transparent faces
                    if(faceBufferStorageTransparentFlat.PrimitiveCount > 0)
                    {
                        DrawContext.FlushBuffer(
                            faceBufferStorageTransparentFlat.VertexBuffer,
                            faceBufferStorageTransparentFlat.VertexBufferCount,
                            faceBufferStorageTransparentFlat.IndexBuffer,
                            faceBufferStorageTransparentFlat.IndexBufferCount,
                            faceBufferStorageTransparentFlat.VertexFormat,
                            faceBufferStorageTransparentFlat.EffectInstance,
                            PrimitiveType.TriangleList,
                            0,
                            faceBufferStorageTransparentFlat.PrimitiveCount);
                    }
            }
            catch (Exception exception)
            {
                // A failure while building or flushing is written to debug output, and the rest of
                // the frame is skipped instead of raising into Revit.
                Debug.WriteLine(exception.Message);
            }
        }

        /// <summary>
        /// Hook for subclasses; the base returns an empty list, so the base server draws no edges.
        /// </summary>
        public virtual List<RenderableLine> PrepareLines()
        {
            return new List<RenderableLine>();
        }

        public virtual List<RenderableSolid> PrepareSolids()
        {
            return new List<RenderableSolid>();
        }

        /// <summary>
        /// Solids for the flat highlight buffer; unlike PrepareSolids, they are not split by alpha.
        /// </summary>
        public virtual List<RenderableSolid> PrepareHighlightSolids()
        {
            return new List<RenderableSolid>();
        }

        /// <summary>
        /// Collect geometry and primitive types in the scene.
        /// </summary>
        public virtual void CreateBufferStorageForElement(DisplayStyle displayStyle, View view)
        {
            // Cleared before building, so if the build fails part way, the partial buffers stay in
            // use until something sets NeedsRefresh again.
            NeedsRefresh = false;
            // The previous buffers are released before they are replaced.
            edgeBufferStorage?.Dispose();
            faceBufferStorage?.Dispose();
            faceBufferStorageTransparent?.Dispose();
            edgeBufferStorage = new RenderingPassBufferStorage(displayStyle);
            // HLR faces keep the HLR style, so ProcessFaces paints them white with the colour's
            // transparency.
            faceBufferStorage = new RenderingPassBufferStorage(displayStyle);
            faceBufferStorageTransparent = new RenderingPassBufferStorage(displayStyle);

            // Lines are tessellated into edgeBufferStorage first, accumulating the vertex and
            // segment counts that ProcessEdges needs to size its buffers.
            foreach (var renderableLine in PrepareLines())
            {
                if (renderableLine == null || renderableLine.Line == null)
                    continue;
                // Retrieve Geometry info through specific Geometric Object type.
                CheckIntoBuffer(renderableLine);
            }

            foreach (var renderableSolid in PrepareSolids())
            {
                if (renderableSolid == null)
                    continue;

                // Each solid is meshed once, and its vertex and triangle counts are added to the
                // chosen buffer so ProcessFaces can allocate exactly that many.
                Elements.Geometry.Mesh mesh = renderableSolid.Solid.ToMesh();
                MeshInfo info = new MeshInfo(mesh, renderableSolid.Color);

                // Alpha 255 is opaque; for example, a colour with alpha 128 sends the mesh to the
                // transparent buffer drawn in Revit's transparent pass.
                if (renderableSolid.Color.A < 255)
                {
                    faceBufferStorageTransparent.Meshes.Add(info);
                    faceBufferStorageTransparent.VertexBufferCount += mesh.Vertices.Count;
                    faceBufferStorageTransparent.PrimitiveCount += mesh.Triangles.Count;
                }
                else
                {
                    faceBufferStorage.Meshes.Add(info);
                    faceBufferStorage.VertexBufferCount += mesh.Vertices.Count;
                    faceBufferStorage.PrimitiveCount += mesh.Triangles.Count;
                }
            }


            // Create VertexBuffers into the scene
            ProcessEdges(this.edgeBufferStorage);
            // Each Process call returns early for an empty buffer, leaving its GPU buffers unset
            // with a primitive count of 0.
            ProcessFaces(this.faceBufferStorage);
            ProcessFaces(faceBufferStorageTransparent);
        }

        /// <summary>
        /// Rebuilt on each call without a NeedsRefresh check, so highlight solids track dragging.
        /// Every solid goes into the one flat buffer, whatever its alpha.
        /// </summary>
        public virtual void CreateBufferStorageForHighlights(View view)
        {
            // FlatColors means no normals, so the highlights keep a constant color and do not
            // blend with the shaded neighboring faces. Last frame's buffers are released first.
            faceBufferStorageTransparentFlat?.Dispose();
            faceBufferStorageTransparentFlat =
                new RenderingPassBufferStorage(DisplayStyle.FlatColors);

            foreach(var renderableSolid in PrepareHighlightSolids())
            {
                if (renderableSolid == null)
                    continue;

                Elements.Geometry.Mesh mesh = renderableSolid.Solid.ToMesh();
                MeshInfo info = new MeshInfo(mesh, renderableSolid.Color);

                faceBufferStorageTransparentFlat.Meshes.Add(info);
                faceBufferStorageTransparentFlat.VertexBufferCount += mesh.Vertices.Count;
                faceBufferStorageTransparentFlat.PrimitiveCount += mesh.Triangles.Count;
            }

            ProcessFaces(faceBufferStorageTransparentFlat);
        }

        public void CreateBufferStorageForArrayOrientationSelectionGeometry(View view)
        {
            // Reuses the highlight build, so the orientation geometry comes from
            // PrepareHighlightSolids. In edit mode during that state the buffer is built twice per
            // frame, and the second build replaces the first.
            CreateBufferStorageForHighlights(view);
        }

        /// <summary>
        /// Check the ready-to-render edge into buffer.
        /// </summary>
        /// <param name="edge"></param>
        private void CheckIntoBuffer(RenderableLine edge)
        {
            // Converts the line to a Revit line and tessellates it. n points give n-1 segments, so
            // a straight line with 2 points adds 2 vertices and 1 segment.
            IList<Vector3> points = edge.Line.ToRevitLine().Tessellate().Select(x => x.ToVector3()).ToList();
            this.edgeBufferStorage.VertexBufferCount += points.Count;
            this.edgeBufferStorage.PrimitiveCount += (points.Count - 1);
            this.edgeBufferStorage.EdgeXYZs.Add(points);
        }

        /// <summary>
        /// Process vertex buffer and index buffer for face.
        /// </summary>
        private static void ProcessFaces(RenderingPassBufferStorage bufferStorage)
        {
            List<MeshInfo> meshes = bufferStorage.Meshes;
            List<int> vertexOffsets = new List<int>();
            if (meshes.Count == 0)
            {
                return;
            }

            //shading only
            bool hasNormals = bufferStorage.DisplayStyle == DisplayStyle.Shading || bufferStorage.DisplayStyle == DisplayStyle.ShadingWithEdges;
            
            // Only Shading and ShadingWithEdges carry normals; every other style, including the
            // FlatColors used for highlights, writes position and colour only.
            bufferStorage.FormatBits = hasNormals ? VertexFormatBits.PositionNormalColored : VertexFormatBits.PositionColored;
            // Size is in floats: floats per vertex times the vertex total counted while collecting
            // meshes.
            int size = (hasNormals ? VertexPositionNormalColored.GetSizeInFloats() : VertexPositionColored.GetSizeInFloats()) * bufferStorage.VertexBufferCount;
            // vertexOffsets[k] is the index of mesh k's first vertex in the shared buffer. For
            // example, meshes with 8 and 12 vertices give 0, 8 and 20.
            vertexOffsets.Add(0);
            bufferStorage.VertexBuffer = new VertexBuffer(size);

            // The buffer is mapped before the stream can write vertices and unmapped again before
            // drawing.
            bufferStorage.VertexBuffer.Map(size);
            
            //set normals
            if (hasNormals)
            {
                VertexStreamPositionNormalColored vertexStream = bufferStorage.VertexBuffer.GetVertexStreamPositionNormalColored();

                foreach (var mInfo in meshes)
                {
                    Elements.Geometry.Mesh originalMesh = mInfo.Mesh;

                    foreach (var vertex in originalMesh.Vertices)
                    {

                        vertexStream.AddVertex(new VertexPositionNormalColored(
                          vertex.Position.ToXYZ(),
                          vertex.Normal.ToXYZ(),
                          mInfo.Color.ToColorWithTransparency()));

                    }

                    vertexOffsets.Add(vertexOffsets.Last() + originalMesh.Vertices.Count);
                }
            } //set just the vertices
            else
            {
                VertexStreamPositionColored vertexStream = bufferStorage.VertexBuffer.GetVertexStreamPositionColored();

                foreach (var mInfo in meshes)
                {
                    Elements.Geometry.Mesh originalMesh = mInfo.Mesh;

                    // In HLR, faces are white and keep only the colour's alpha, inverted into
                    // transparency: alpha 128 gives transparency 127, and alpha 255 gives 0, fully
                    // opaque.
                    ColorWithTransparency color = (bufferStorage.DisplayStyle == DisplayStyle.HLR)
                        ? new ColorWithTransparency(255, 255, 255, Convert.ToUInt32(255 - mInfo.Color.A))
                        : mInfo.Color.ToColorWithTransparency();

                    foreach (var vertex in originalMesh.Vertices)
                    {

                        vertexStream.AddVertex(new VertexPositionColored
                          (vertex.Position.ToXYZ(),
                          color));

                    }

                    vertexOffsets.Add(vertexOffsets.Last() + originalMesh.Vertices.Count);
                }
            }



            bufferStorage.VertexBuffer.Unmap();

            int i = 0;
            // Room for one IndexTriangle per counted triangle, so PrimitiveCount must equal the
            // sum of the triangle counts of all meshes.
            bufferStorage.IndexBufferCount = bufferStorage.PrimitiveCount * IndexTriangle.GetSizeInShortInts();
            bufferStorage.IndexBuffer = new IndexBuffer(bufferStorage.IndexBufferCount);

            bufferStorage.IndexBuffer.Map(bufferStorage.IndexBufferCount);
            IndexStreamTriangle streamTriangle = bufferStorage.IndexBuffer.GetIndexStreamTriangle();

            foreach (var mInfo in meshes)
            {
                Elements.Geometry.Mesh originalMesh = mInfo.Mesh;
                // Mesh-local indices are shifted by the mesh's offset. For instance, after a first
                // mesh of 8 vertices, triangle (0,1,2) of the second mesh becomes (8,9,10).
                int vertexOffset = vertexOffsets[i];
                for (int j = 0; j < originalMesh.Triangles.Count; j++)
                {
                    var originalTriangle = originalMesh.Triangles[j];
                    streamTriangle.AddTriangle(new IndexTriangle(
                      vertexOffset + originalTriangle.Vertices[0].Index,
                      vertexOffset + originalTriangle.Vertices[1].Index,
                      vertexOffset + originalTriangle.Vertices[2].Index));
                }

                i++;
            }
            bufferStorage.IndexBuffer.Unmap();

            // Format and effect come from the same bits as the vertices written above, so
            // FlushBuffer reads the layout that was stored.
            bufferStorage.VertexFormat = new VertexFormat(bufferStorage.FormatBits);
            bufferStorage.EffectInstance = new EffectInstance(bufferStorage.FormatBits);
        }

        /// <summary>
        /// Process vertex buffer and index buffer for edge.
        /// </summary>
        private static void ProcessEdges(RenderingPassBufferStorage bufferStorage)
        {
            List<IList<Vector3>> edgesInfo = bufferStorage.EdgeXYZs;
            if (edgesInfo.Count == 0)
            {
                return;
            }
            // Edges never carry normals, whatever the display style.
            bufferStorage.FormatBits = VertexFormatBits.PositionColored;
            int sizeInFoats = VertexPositionColored.GetSizeInFloats() * bufferStorage.VertexBufferCount;
            List<int> vertexOffsets = new List<int>();
            vertexOffsets.Add(0);
            bufferStorage.VertexBuffer = new VertexBuffer(sizeInFoats);
            bufferStorage.VertexBuffer.Map(sizeInFoats);

            VertexStreamPositionColored streamPosCol = bufferStorage.VertexBuffer.GetVertexStreamPositionColored();
            foreach (IList<Vector3> points in edgesInfo)
            {
                foreach (Vector3 p in points)
                {
                    // Every edge vertex is black with zero transparency, which is fully opaque.
                    streamPosCol.AddVertex(new VertexPositionColored
                          (p.ToXYZ(),
                          new ColorWithTransparency(0, 0, 0, 0)));
                }
                vertexOffsets.Add(vertexOffsets.Last() + points.Count);
            }

            bufferStorage.VertexBuffer.Unmap();
            int i = 0;
            bufferStorage.IndexBufferCount = bufferStorage.PrimitiveCount * IndexLine.GetSizeInShortInts();
            bufferStorage.IndexBuffer = new IndexBuffer(bufferStorage.IndexBufferCount);

            bufferStorage.IndexBuffer.Map(bufferStorage.IndexBufferCount);
            IndexStreamLine indexStream = bufferStorage.IndexBuffer.GetIndexStreamLine();
            foreach (IList<Vector3> points in edgesInfo)
            {
                int vertexOffset = vertexOffsets[i];
                // Segments join consecutive points within one edge only. An edge of 3 points at
                // offset 5 yields lines (5,6) and (6,7), and no segment links it to the next edge.
                for (int j = 1; j < points.Count; j++)
                {
                    indexStream.AddLine(new IndexLine(vertexOffset + j - 1, vertexOffset + j));
                }

                i++;
            }
            bufferStorage.IndexBuffer.Unmap();

            bufferStorage.VertexFormat = new VertexFormat(bufferStorage.FormatBits);
            bufferStorage.EffectInstance = new EffectInstance(bufferStorage.FormatBits);
        }


    }
}
