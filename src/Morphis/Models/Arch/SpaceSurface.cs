/*
 * Holds the geometry of one space surface read from a Revit element, identified by that element's
 * name, id and level id. Perimeter paths come in groups, user-drawn paths come in a flat list, and
 * sub-surfaces carry their own paths and boundary lines. AllPaths flattens the perimeter groups
 * and appends the user-drawn paths. GetLinesForDirectContext3dRender gathers lines from all of
 * these into one list for rendering.
 */
using RalveZo.Morphis.Models.Abstract;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Elements.Geometry;
using RalveZo.Morphis.Utilities;
using RalveZo.Morphis.UI.AppSettings;

namespace RalveZo.Morphis.Models.Arch
{
    public class SpaceSurface
    {
        public string RevitInputElementName { get; }
        public int RevitInputElementId { get; }
        public int RevitLevelId { get; }
        public List<List<Path>> PerimeterPaths { get; set; } = new List<List<Path>>();
        public List<Path> UserDrawnPaths { get; set; } = new List<Path>();
        public List<SpaceSubSurface> SpaceSubSurfaces { get; set; } = new List<SpaceSubSurface>();

        private List<Path> paths;

        /// <summary>
        /// Rebuilds the list on every read and keeps it in the private field. Perimeter paths come
        /// first, in group order, then the user-drawn paths. Each read returns a new list, so
        /// adding to it leaves the source collections unchanged.
        /// </summary>
        public List<Path> AllPaths
        {
            get
            {
                paths = PerimeterPaths
                    .SelectMany(p => p)
                    .Concat(UserDrawnPaths)
                    .ToList();

                return paths;
            }
        }


        public List<Elements.Geometry.Vector3> tempIntersectionPoints { get; set; } = new List<Elements.Geometry.Vector3>();
        public SpaceSurface(string revitInputElementName, int revitInputElementId, int revitLevelId)
        {
            RevitInputElementName = revitInputElementName;
            RevitInputElementId = revitInputElementId;
            RevitLevelId = revitLevelId;
        }

        /// <summary>
        /// Lines are appended in a fixed order: perimeter layer lines, sub-surface boundary lines,
        /// optional region path lines, then module lines of sub-surfaces and then of perimeter
        /// paths. Any exception discards the partial list and returns an empty one. That includes
        /// First or Last on a user path with no layers.
        /// </summary>
        public IEnumerable<Line> GetLinesForDirectContext3dRender(bool isDrawing)
        {
            try
            {
                List<Line> resultLines = new List<Line>();
                resultLines.AddRange(PerimeterPaths.SelectMany(p => p).SelectMany(a => a.PathLayers).Select(pl => pl.CleanLayerLine0).ToList());
                resultLines.AddRange(SpaceSubSurfaces.SelectMany(x => x.BoundaryLines.SelectMany(l => l).Select(lbdm => lbdm.Line)));

                if (DisplaySettingsViewModel._renderRegionPathLines)
                {
                    resultLines.AddRange(SpaceSubSurfaces.SelectMany(r => r.Paths.SelectMany(p => p.PathLayers).Select(pl => pl.CleanLayerLine0)).ToList());
                }

                resultLines.AddRange(SpaceSubSurfaces.SelectMany(x => x.Paths.SelectMany(p => p.PathLayers.SelectMany(pl => pl.Modules.SelectMany(m => m.GetLinesForDirectContext3dRender())))).ToList());
                resultLines.AddRange(PerimeterPaths.SelectMany(p => p.SelectMany(a => a.PathLayers.SelectMany(pl => pl.Modules.SelectMany(m => m.GetLinesForDirectContext3dRender())))).ToList());

                if (isDrawing)
                {
                    resultLines.AddRange(UserDrawnPaths.Select(p => p.PathLayers.First()).Select(pl => pl.CleanLayerLine0));
                    resultLines.AddRange(UserDrawnPaths.Select(p => p.PathLayers.Last()).Select(pl => pl.CleanLayerLine1));
                }

                return resultLines;

            }
            catch (Exception e)
            {
                Debug.WriteLine("Morphis: failed to generate Render Lines for the SpaceSurface: " + e.Message);
                return new List<Line>();
            }
        }
    }
}
