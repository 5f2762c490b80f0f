/*
 * Builds layered offset lines along paths and fills those layers with modules. For perimeter and
 * user paths, GeneratePathLayersWithRawLines first gives each layer raw inner and outer edge lines
 * (0 and 1). CleanConnectedPaths then joins the edges of paths that meet end to start into clean
 * lines. For sub-surfaces, GenerateWithinSubSurface repeats the path type in rows across the
 * boundary and trims each layer edge to it, writing clean lines directly. Module generation reads
 * only the clean lines, and static flags on LayoutGdControlViewModel switch between
 * flush-to-perimeter and aligned module runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elements;
using Elements.Geometry;
using RalveZo.Common.Extensions;
using RalveZo.Morphis.Models.Abstract;
using RalveZo.Morphis.Models.Arch;
using RalveZo.Morphis.Models.Common;
using RalveZo.Morphis.UI.LayoutGen;

namespace RalveZo.Morphis.Utilities.LayoutGen
{
    public static class GenerateModules
    {
        /// <summary>
        /// Builds and joins layer lines but creates no modules. The raw step must come first
        /// because CleanConnectedPaths reads RawLayerLine0/1 and expects freshly created layers
        /// whose clean lines are still null.
        /// </summary>
        public static void GenerateLayersOnUserPaths(List<Path> paths)
        {
            //Find paths traces and clean them
            GeneratePathLayersWithRawLines(paths);

            //See what the clean layers should be if not pertinent to a path
            CleanConnectedPaths(paths);
        }

        /// <summary>
        /// Expects the paths in loop order, each line starting where the previous one ends, so the
        /// joins and the polygon both follow the perimeter.
        /// </summary>
        public static void GenerateModulesOnPerimeterPathLoop(List<Path> perimeterPathLoop, bool isInteriorLoop)
        {
            //Find paths traces and clean them
            GeneratePathLayersWithRawLines(perimeterPathLoop);

            //See what the clean layers should be if not pertinent to a path
            CleanConnectedPaths(perimeterPathLoop);

            // The polygon uses only each path's start point, so its edges match the path lines
            // only when the loop is ordered and closed.
            var polygon = new Elements.Geometry.Polygon(perimeterPathLoop.Select(p => p.Line.Start).ToList());
            foreach (var path in perimeterPathLoop)
            {
                // The inward direction becomes the side that module backs face, so modules on an
                // outer loop face outward from the interior.
                var offsetDirectionForBackOfModule = HyparElementUtilities.FindDirectionFromEdgeTowardsPolygonInterior(path.Line, polygon);
                
                //We need to account for two loops not being concentric
                if (isInteriorLoop)
                {
                    // For an interior loop, flipping the direction makes the module backs point
                    // away from the polygon instead of into it.
                    offsetDirectionForBackOfModule = offsetDirectionForBackOfModule.Negate();
                }
                GenerateInnerArrayModulesAlongAllPathLayers(path, offsetDirectionForBackOfModule);
            }
        }
        /// <summary>
        /// Discards any existing layers, so anything computed from the old PathLayers is lost. A
        /// path type with no layers still gets one zero-width "NONE" layer lying on the path line,
        /// so joining and capping have a layer to work on.
        /// </summary>
        private static void GeneratePathLayersWithRawLines(List<Path> paths)
        {
            foreach (var path in paths)
            {
                path.PathLayers.Clear();
                if (!path.PathType.Layers.Any())
                {
                    var pathLayer = new RalveZo.Morphis.Models.Arch.PathLayer(path, new PathLayerType("NONE", path.PathType, 0))
                    {
                        RawLayerLine0 = path.Line,
                        RawLayerLine1 = path.Line
                    };
                    path.PathLayers.Add(pathLayer);
                }
                var baseCurve = path.Line;
                // For user-drawn paths the base curve is shifted by justification, and the layers
                // are then stacked back from it on the opposite side. With Right justification and
                // widths 0.2 and 0.1, the base moves 0.3 away, and the last layer's far edge lands
                // back on the path line. Center moves it half that, and any other case stacks
                // layers from the line itself.
                if (path.PathUsage == PathUsage.UserDrawn || path.PathUsage ==PathUsage.UserDrawnLinked)
                {
                    if (path.PathJustification == PathJustification.Right)
                    {
                        baseCurve = baseCurve.Offset(path.PathType.Layers.Sum(l => l.Width), false);
                    }
                    else if (path.PathJustification == PathJustification.Center)
                    {
                        baseCurve = baseCurve.Offset(path.PathType.Layers.Sum(l => l.Width) / 2, false);
                    }
                }

                var index = 0;
                foreach (var layer in path.PathType.Layers)
                {
                    // Layer edges come from running totals of widths. For widths [0.2, 0.1, 0.3],
                    // layer 1 spans 0.2 to 0.3 from the base curve.
                    var start = path.PathType.Layers.Take(index).Sum(l => l.Width);
                    var finish = path.PathType.Layers.Take(index + 1).Sum(l => l.Width);
                    var layerLine0 = baseCurve.Offset(start, true);
                    var layerLine1 = baseCurve.Offset(finish, true);
                    var pathLayer = new RalveZo.Morphis.Models.Arch.PathLayer(path, layer)
                    {
                        RawLayerLine0 = layerLine0,
                        RawLayerLine1 = layerLine1
                    };
                    path.PathLayers.Add(pathLayer);
                    index++;
                }
            }
        }
        /// <summary>
        /// Pairs each path with its predecessor, and with more than one path the first is paired
        /// with the last, closing a loop. Where a previous end and this start do not meet, or the
        /// path stands alone, both ends are flagged as capped and the clean lines copy the raw
        /// ones. Otherwise each layer's edges are joined with the matching layer of the previous
        /// path, and both paths' clean lines are rewritten.
        /// </summary>
        private static void CleanConnectedPaths(List<Path> paths)
        {
            var index = 0;
            foreach (var path in paths)
            {
                Path prevPath = null;
                if (index == 0 && paths.Count > 1)
                {
                    prevPath = paths.Last();
                }
                else if (index != 0 && paths.Count > 1)
                {
                    prevPath = paths[index - 1];
                }
                index++;

                if (prevPath == null || !prevPath.Line.End.IsAlmostEqualTo(path.Line.Start))
                {
                    path.StartCapped = true;
                    path.EndCapped = true;
                    foreach (var pathLayer in path.PathLayers)
                    {
                        pathLayer.CleanLayerLine0 = pathLayer.RawLayerLine0;
                        pathLayer.CleanLayerLine1 = pathLayer.RawLayerLine1;
                    }

                    continue;
                }

                var layerIndex = 0;
                foreach (var pathLayer in path.PathLayers)
                {
                    // A layer may already hold clean lines from an earlier join, so those are
                    // preferred over raw lines and earlier trims carry forward.
                    var line0 = pathLayer.CleanLayerLine0 == null ? pathLayer.RawLayerLine0 : pathLayer.CleanLayerLine0;
                    var line1 = pathLayer.CleanLayerLine1 == null ? pathLayer.RawLayerLine1 : pathLayer.CleanLayerLine1;
                    // When this path has more layers than the previous one, every extra layer
                    // joins the previous path's last layer. With 2 previous layers and 4 here,
                    // layers 2 and 3 both use previous layer 1, because the index is clamped again
                    // after each increment.
                    var pathLayerIndex = prevPath.PathLayers.Count - 1;
                    if (layerIndex > pathLayerIndex)
                    {
                        layerIndex = pathLayerIndex;
                    }
                    var prevLine0 = prevPath.PathLayers[layerIndex].CleanLayerLine0 == null
                        ? prevPath.PathLayers[layerIndex].RawLayerLine0
                        : prevPath.PathLayers[layerIndex].CleanLayerLine0;
                    var prevLine1 = prevPath.PathLayers[layerIndex].CleanLayerLine1 == null
                        ? prevPath.PathLayers[layerIndex].RawLayerLine1
                        : prevPath.PathLayers[layerIndex].CleanLayerLine1;
                    // ConnectTwoLines is used as returning the previous line first and the current
                    // line second, and each side is written back to its own path.
                    var newLines0 = HyparElementUtilities.ConnectTwoLines(prevLine0, line0);
                    var newLines1 = HyparElementUtilities.ConnectTwoLines(prevLine1, line1);
                    pathLayer.CleanLayerLine0 = newLines0[1];
                    pathLayer.CleanLayerLine1 = newLines1[1];
                    prevPath.PathLayers[layerIndex].CleanLayerLine0 = newLines0[0];
                    prevPath.PathLayers[layerIndex].CleanLayerLine1 = newLines1[0];

                    layerIndex++;
                }
            }
        }

        /// <summary>
        /// Returns without changes when the inner array flag is off, the boundary has no loops, or
        /// the first (outer) loop is empty. It also returns when every layer either has no module
        /// types or is narrower than the minimum width.
        /// </summary>
        public static void GenerateWithinSubSurface(SpaceSubSurface subSurface, PathType innerArrayPathType)
        {
            var boundary = subSurface.BoundaryLines;
            if (!LayoutGdControlViewModel._innerArray || !boundary.Any())
            {
                return;
            }

            var boundaryOuterLoop = boundary.FirstOrDefault();
            if (boundaryOuterLoop == null || boundaryOuterLoop.Count == 0)
            {
                return;
            }

            if (innerArrayPathType.Layers.All(ptl => !ptl.ModuleTypes.Any() || ptl.Width < PathLayerType.MinimumLayerWidth))
            {
                return;
            }

            // The rows run parallel to the outer-loop edge picked by ArrayOrientationIndex, and
            // that edge must exist at that index.
            var baseAlignmentCurve = boundaryOuterLoop[subSurface.ArrayOrientationIndex].Line;
            var baseAlignmentCurveDirection = baseAlignmentCurve.Direction();
            var distance = GetOffsetDirectionAndTotalAllowableDistanceForRowPaths(boundaryOuterLoop.Select(x => x.Line).ToList(), baseAlignmentCurve, baseAlignmentCurveDirection);
            var totalAllowablesDistance = distance.Item1;
            var offsetDirection = distance.Item2;
            var pathTypeWidth = innerArrayPathType.Layers.Sum(l => l.Width);
            // The sub-surface's extent across the rows, divided by the full path-type width, sets
            // the number of rows. With an extent of 10 and a width of 3, floor(3.33) - 1 = 2 is
            // passed to Array. The untrimmed base edge is added below as a row of its own.
            var noArrays = (int)Math.Floor(totalAllowablesDistance / pathTypeWidth) - 1;
            var tentativeRowLines = baseAlignmentCurve.Array(offsetDirection, pathTypeWidth, noArrays);
            // Only the first row, on the base edge, is left untrimmed. Each arrayed row is trimmed
            // to the boundary and can split into several spans, for example across a hole, and
            // each span becomes its own path.
            var rowPaths = new List<Path>
            {
                new Path(baseAlignmentCurve.Start, baseAlignmentCurve.End, innerArrayPathType, PathUsage.AreaArray)
            };
            foreach (var tentativeRowLine in tentativeRowLines)
            {
                var lines = trimLineToBoundaryPolygon(tentativeRowLine, boundary, baseAlignmentCurveDirection);
                foreach (var line in lines)
                {
                    var path = new Path(line.Start, line.End, innerArrayPathType, PathUsage.AreaArray);
                    rowPaths.Add(path);
                }
            }

            //Step 1.A: Set layer lines - and clean the ends if requested
            var startPoints = new List<Vector3>();
            // Each layer's inner edge is the row line moved by the widths of the earlier layers,
            // and its outer edge is moved by this layer's width more. Both edges are trimmed to
            // every boundary loop, keeping the piece whose midpoint is nearest the untrimmed
            // midpoint. When trimming finds nothing, the untrimmed edge is used.
            var endPoints = new List<Vector3>();
            foreach (var rowPath in rowPaths)
            {
                for (var layerIndex = 0; layerIndex < innerArrayPathType.Layers.Count; layerIndex++)
                {
                    var baseCurve = rowPath.Line;
                    var offset = 0d;
                    if (layerIndex != 0)
                    {
                        offset = innerArrayPathType.Layers.Take(layerIndex)
                            .Sum(layerType => layerType.Width);
                        baseCurve = baseCurve.Translate(offsetDirection, offset);
                    }
                    var layerWidth = innerArrayPathType.Layers[layerIndex].Width;
                    var layerLineRaw1 = baseCurve.Translate(offsetDirection, layerWidth);

                    var baseCurve0Lines = trimLineToBoundaryPolygon(baseCurve, boundary, baseAlignmentCurveDirection);
                    var layerLine0 = baseCurve0Lines.OrderBy(x => x.PointAt(0.5).DistanceTo(baseCurve.PointAt(0.5)))
                        .FirstOrDefault();

                    var baseCurve1Lines = trimLineToBoundaryPolygon(layerLineRaw1, boundary, baseAlignmentCurveDirection);
                    var layerLine1 = baseCurve1Lines.OrderBy(x => x.PointAt(0.5).DistanceTo(layerLineRaw1.PointAt(0.5)))
                        .FirstOrDefault();

                    if (layerLine0 == null)
                    {
                        layerLine0 = baseCurve;
                    }
                    if (layerLine1 == null)
                    {
                        layerLine1 = layerLineRaw1;
                    }

                    // In flush mode an edge whose midpoint was already recorded, compared with
                    // Vector3 equality among earlier inner or outer edges respectively, is set to
                    // null. FormLineToArrayOn later returns null for such a layer, so it gets no
                    // modules.
                    if (LayoutGdControlViewModel.LayerEndsFlushToPerimeter)
                    {
                        if (startPoints.Contains(layerLine0.PointAt(0.5)))
                        {
                            layerLine0 = null;
                        }
                        if (endPoints.Contains(layerLine1.PointAt(0.5)))
                        {
                            layerLine1 = null;
                        }

                        if (layerLine0 != null)
                        {
                            startPoints.Add(layerLine0.PointAt(0.5));
                        }

                        if (layerLine1 != null)
                        {
                            endPoints.Add(layerLine1.PointAt(0.5));
                        }
                    }

                    var pathLayer = new RalveZo.Morphis.Models.Arch.PathLayer(rowPath, innerArrayPathType.Layers[layerIndex])
                    {
                        CleanLayerLine0 = layerLine0,
                        CleanLayerLine1 = layerLine1
                    };
                    rowPath.PathLayers.Add(pathLayer);
                }
            }

            //Step 1.B: Generate modules on all Layers
            foreach (var rowPath in rowPaths)
            {
                // The row offset direction serves as the module back direction for every row.
                GenerateInnerArrayModulesAlongAllPathLayers(rowPath, offsetDirection);
            }

            subSurface.Paths.AddRange(rowPaths);
        }
        /// <summary>
        /// Measures the sub-surface in a bounding rectangle aligned to the base edge. Returns the
        /// length of the rectangle side most nearly perpendicular to the base edge as the cross-row
        /// extent, and the direction from the base edge into the rectangle as the row offset.
        /// </summary>
        private static (double, Vector3) GetOffsetDirectionAndTotalAllowableDistanceForRowPaths(List<Line> subLoop, Line baseCurve, Vector3 baseCurveDirection)
        {
            //Create a bounding "rectangle" polygon
            var polygon = Elements.Geometry.Polygon.FromAlignedBoundingBox2d(subLoop.Select(l => l.Start), baseCurveDirection, 0.1);
            var line = GetMostPerpendicularPolygonSegmentToLine(polygon, baseCurveDirection);
            var distance = line.Length();

            //Offset vector
            var offsetDirection = HyparElementUtilities.FindDirectionFromEdgeTowardsPolygonInterior(baseCurve, polygon);
            
            return (distance, offsetDirection);
        }
        private static Line GetMostPerpendicularPolygonSegmentToLine(Elements.Geometry.Polygon polygon, Vector3 lineDirection)
        {
            var lines = polygon.Segments();
            // Takes a box side exactly perpendicular to the base edge; otherwise the side nearest
            // perpendicular, with the lowest absolute dot product.
            var result = lines.FirstOrDefault(l => l.Direction().Dot(lineDirection).ApproximatelyEquals(0));
            if (result == null)
            {
                result = lines.OrderBy(l => Math.Abs(l.Direction().Dot(lineDirection))).First();
            }
            return result;
        }
        /// <summary>
        /// Collects where the line meets every segment of every boundary loop and returns no spans
        /// when there are fewer than two hits. The hits are sorted along the base direction and
        /// paired as 0–1, 2–3 and so on, which assumes the hits alternate between entering and
        /// leaving. For hits at 0, 2, 5 and 9, the spans are [0,2] and [5,9]. A trailing odd hit is
        /// ignored.
        /// </summary>
        private static List<Line> trimLineToBoundaryPolygon(Line line, List<List<LineBasedDataModel>> subSurfaceBoundaryLines, Vector3 baseAlignmentCurveDirection)
        {
            var toReturn = new List<Line>();

            IList<Vector3> points = new List<Vector3>();
            var subLines = subSurfaceBoundaryLines.SelectMany(l => l)
                .Select(x => x.Line);
            foreach (var subLine in subLines)
            {
                var result = subLine.FindIntersectionsWithLine(line, true);
                if (result != null)
                {
                    var point = (Vector3)result;
                    points.Add(point);
                }
            }
            if (points.Count < 2)
            {
                return toReturn;
            }

            var pointsToCheck = points.OrderBy(p => p, new SortInDirectionVector3(baseAlignmentCurveDirection)).ToList();
            for (var index = 0; index < pointsToCheck.Count - 1; index += 2)
            {
                var vector0 = pointsToCheck[index];
                var vector1 = pointsToCheck[index + 1];
                // Coincident pairs give no span, and each kept span is oriented to run along the
                // base direction.
                if (!vector0.IsAlmostEqualTo(vector1))
                {
                    if (vector0.FindDirection(vector1).IsAlmostEqualTo(baseAlignmentCurveDirection))
                    {
                        toReturn.Add(new Line(vector0, vector1));
                    }
                    else
                    {
                        toReturn.Add(new Line(vector1, vector0));
                    }
                }
            }

            return toReturn;
        }
        /// <summary>
        /// In flush mode each layer gets its own array line, fitted between its two clean edges.
        /// Otherwise one narrowest line, common to the row, is projected onto every layer's inner
        /// edge, so module runs line up across layers. Layers without module types or with
        /// non-positive width are skipped in both modes.
        /// </summary>
        private static void GenerateInnerArrayModulesAlongAllPathLayers(Path rowPath, Vector3 offsetDirectionForBackOfModule)
        {
            if (LayoutGdControlViewModel.LayerEndsFlushToPerimeter)
            {
                foreach (var layer in rowPath.PathLayers)
                {
                    if (!layer.PathLayerType.ModuleTypes.Any() ||
                        layer.PathLayerType.Width <= 0)
                    {
                        continue;
                    }

                    var lineToArrayOn = FormLineToArrayOn(layer);
                    if (lineToArrayOn == null)
                    {
                        continue;
                    }

                    CreateModulesOnPathLayer(lineToArrayOn, layer, offsetDirectionForBackOfModule);
                }
            }
            else
            {
                var formedArrayLine = FormNarrowestLineFromPathLayers(rowPath);
                foreach (var layer in rowPath.PathLayers)
                {
                    if (!layer.PathLayerType.ModuleTypes.Any() ||
                        layer.PathLayerType.Width <= 0)
                    {
                        continue;
                    }
                    var start = formedArrayLine.Start.ClosestPointOn(layer.CleanLayerLine0);
                    var end = formedArrayLine.End.ClosestPointOn(layer.CleanLayerLine0);
                    var lineForLayer = new Line(start, end);
                    CreateModulesOnPathLayer(lineForLayer, layer, offsetDirectionForBackOfModule);
                }
            }
        }

        /// <summary>
        /// Returns null when either edge is missing or when the refined ends coincide, so the
        /// caller skips the layer.
        /// </summary>
        private static Line FormLineToArrayOn(PathLayer layer)
        {
            if (layer.CleanLayerLine0 == null || layer.CleanLayerLine1 == null)
            {
                return null;
            }

            //First loop through each start line and get the end point that corresponds to the points
            var start0 = GetRefinedEndPointOfLayerLine(layer, layer.CleanLayerLine0.Start, true);
            var end0 = GetRefinedEndPointOfLayerLine(layer, layer.CleanLayerLine0.End, false);
            if (start0.IsAlmostEqualTo(end0))
            {
                return null;
            }
            var formedArrayLine = new Line(start0, end0);
            return formedArrayLine;
        }
        /// <summary>
        /// Keeps an inner-edge end when its distance to the outer edge matches the layer width
        /// (AlmostEquals with 3). A different distance means the outer edge ends short at that end,
        /// as at a joined corner, so the outer edge's own end is projected onto the inner edge.
        /// With width 0.6 and a measured 0.9, the projected point replaces the end.
        /// </summary>
        private static Vector3 GetRefinedEndPointOfLayerLine(PathLayer layer, Vector3 layerLineEndPoint, bool atStartPoint)
        {
            Vector3 result;
            var distanceTo = layerLineEndPoint.ClosestPointOn(layer.CleanLayerLine1).DistanceTo(layerLineEndPoint);

            if (distanceTo.AlmostEquals(layer.PathLayerType.Width, 3))
            {
                result = layerLineEndPoint;
            }
            else
            {
                result = atStartPoint
                    ? layer.CleanLayerLine1.Start.ClosestPointOn(layer.CleanLayerLine0)
                    : layer.CleanLayerLine1.End.ClosestPointOn(layer.CleanLayerLine0);
            }
            return result;
        }
        /// <summary>
        /// Starts from the first layer's inner edge and shrinks it against each edge bordering a
        /// module-bearing layer, plus the last layer's outer edge when that layer has modules. Each
        /// edge is paired with its expected distance from the base. First() throws when the row has
        /// no layers.
        /// </summary>
        private static Line FormNarrowestLineFromPathLayers(Path rowPath)
        {
            //Calculate path end points by comparing with other end points.
            var start = Vector3.Origin;
            var end = Vector3.Origin;
            var baseCurve = rowPath.PathLayers.First().CleanLayerLine0;
            var lineAndWidthPairs = new List<(Line, double)>();
            var pathLayers = rowPath.PathLayers;
            for (var index = 1; index < pathLayers.Count; index++)
            {
                if (pathLayers[index - 1].PathLayerType.ModuleTypes.Any() ||
                    pathLayers[index].PathLayerType.ModuleTypes.Any())
                {
                    var distanceFromBase = pathLayers.Take(index).Sum(l => l.PathLayerType.Width);
                    lineAndWidthPairs.Add((pathLayers[index].CleanLayerLine0, distanceFromBase));
                }
            }

            if (pathLayers.Last().PathLayerType.ModuleTypes.Any())
            {
                var distanceFromBase = pathLayers.Take(pathLayers.Count).Sum(l => l.PathLayerType.Width);
                lineAndWidthPairs.Add((pathLayers.Last().CleanLayerLine1, distanceFromBase));
            }

            foreach (var (line, width) in lineAndWidthPairs)
            {
                start = baseCurve.Start;
                end = baseCurve.End;
                var point = baseCurve.Start.ClosestPointOn(line);
                // If a base end lies farther than the expected distance from that edge, the edge
                // is shorter there, so the end moves to that edge's end projected onto the base.
                // Example: base from x=0 to 10 and an edge at 0.5 starting at x=1 give about 1.118
                // > 0.5, so the start moves to x=1.
                if (!point.DistanceTo(baseCurve.Start).AlmostEquals(width, 3) &&
                    point.DistanceTo(baseCurve.Start) > width)
                {
                    start = line.Start.ClosestPointOn(baseCurve);
                }

                var point1 = baseCurve.End.ClosestPointOn(line);
                if (!point1.DistanceTo(baseCurve.End).AlmostEquals(width, 3) &&
                    point1.DistanceTo(baseCurve.End) > width)
                {
                    end = line.End.ClosestPointOn(baseCurve);
                }
                // Rebuilding the base each pass makes the shrinking cumulative, so the result fits
                // the shortest edge at each end.
                baseCurve = new Line(start, end);
            }
            return baseCurve;
        }
        private static void CreateModulesOnPathLayer(Line formedArrayLine, PathLayer layer, Vector3 offsetDirectionForBackOfModule)
        {
            // A line shorter than the first module type's target length gets no modules and leaves
            // any earlier Modules in place. Otherwise the generated list replaces the layer's
            // modules.
            if (formedArrayLine.Length() < layer.PathLayerType.ModuleTypes.First().TargetLength)
            {
                return;
            }

            var modulesToAdd = ModulePathPattern
                .GenerateModulesAlongLine(formedArrayLine, offsetDirectionForBackOfModule, layer.PathLayerType)
                .ToList();
            layer.Modules = modulesToAdd;
        }
    }
}
