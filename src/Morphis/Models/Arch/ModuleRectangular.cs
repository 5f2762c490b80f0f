/*
 * Represents one rectangular module placed along a parent edge, described by its boundary polygon
 * and its ModuleType. Its solid is extruded from the boundary on first use, takes the type's color
 * and is cached. The boundary segments feed line rendering.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Elements.Geometry;
using Elements.Geometry.Solids;
using RalveZo.Morphis.Direct3D.Core;

namespace RalveZo.Morphis.Models.Arch
{
    public class ModuleRectangular : IRenderableDC3D
    {
        #region Fields
        private RenderableSolid solid;
        #endregion

        #region Properties
        public ModuleType Type { get; set; }

        public Line ParentEdge { get; }

        public Vector3 CenterPoint => BoundaryLoop.Centroid();

        public Polygon BoundaryLoop { get; }

        /// <summary>
        /// Built by GenerateSolid on first read. Setting it to null forces a rebuild on the next
        /// read, which picks up the current Type.Color.
        /// </summary>
        public RenderableSolid Solid
        {
            get
            {
                if (solid == null)
                {
                    solid = GenerateSolid();
                }

                return solid;
            }
            set { solid = value; }
        }

        public double ActualLength { get; set; } = 5;
        public double ActualWidth { get; set; } = 5;
        #endregion

        #region ctors
        public ModuleRectangular(ModuleType type, Line parentEdge, Polygon boundaryLoop)
        {
            Type = type;
            ParentEdge = parentEdge;
            BoundaryLoop = boundaryLoop;
        }
        #endregion

        #region Public Instance Methods
        /// <summary>
        /// Any exception from segmenting the boundary is written to debug output and turned into an
        /// empty list, so callers get an empty sequence rather than an exception.
        /// </summary>
        public IEnumerable<Line> GetLinesForDirectContext3dRender()
        {
            try
            {
                return BoundaryLoop.Segments();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Morphis: failed to generate Render Lines for the ModuleRectangular: " + ex.Message);
                return new List<Line>();
            }
        }

        public override string ToString()
        {
            return $"{Type.Name} - {Type.TargetLength}";
        }
        #endregion

        #region Private Methods
        private RenderableSolid GenerateSolid()
        {
            // Extrudes the boundary 5 units along +Z. This height is fixed and does not depend on
            // ActualLength or ActualWidth.
            var extrude = new Extrude(new Profile(BoundaryLoop), 5, Vector3.ZAxis, false);

            return new RenderableSolid(extrude.Solid) { Color = Type.Color };
        }
        #endregion
    }
}
