using Elements.Geometry.Solids;
using RalveZo.Morphis.Models.Abstract;
using RalveZo.Morphis.Models.Common;
using System.Collections.Generic;
using RalveZo.Morphis.Direct3D.Core;

namespace RalveZo.Morphis.Models.Arch
{
    /// <summary>
    /// One layer of a path, holding the modules placed in it and its boundary lines.
    /// </summary>
    public class PathLayer
    {
        #region Properties
        /// <summary>
        /// Layer-to-Path is a one-to-many relationship.  One Path will have many Layers
        /// </summary>
        public Path ParentPath { get; private set; }
        /// <summary>
        /// Each PathLayer will have a PathLayerType.  PathLayerTypes establish each of the parameters of behavior and
        /// appearance for each PathLayer.  
        /// <para></para> Many PathLayers may have the same PathLayerType - and are inheritely represent the same types of requirements and have the same 
        /// appearance (color) in UI
        /// </summary>
        public PathLayerType PathLayerType { get; private set; }
        public List<ModuleRectangular> Modules { get; set; } = new List<ModuleRectangular>();

        /// <summary>
        /// Raw and clean lines come in pairs, Line0 and Line1, one for each side of the layer band.
        /// </summary>
        public Elements.Geometry.Line RawLayerLine0 { get; set; }
        public Elements.Geometry.Line RawLayerLine1 { get; set; }
        public Elements.Geometry.Line CleanLayerLine0 { get; set; }
        public Elements.Geometry.Line CleanLayerLine1 { get; set; }

        #endregion

        #region ctors
        public PathLayer(Path parentPath, PathLayerType layerType)
        {
            this.ParentPath = parentPath;
            this.PathLayerType = layerType;
        }
        #endregion
    }
}
