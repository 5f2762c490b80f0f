/*
 * Rebuilds a space surface's layout from its Revit boundary element and the user's clicked lines.
 * GenerateSolution drives the steps in order: it refreshes the user-drawn paths, adding a preview
 * segment to the cursor while drawing is live, then refreshes the perimeter paths from the Room or
 * FilledRegion and generates layers and modules on both. It then intersects everything into closed
 * loops, sets aside loops that match interior perimeter loops as holes, and builds
 * SpaceSubSurfaces around the rest. Existing Path objects are kept and updated in place, matched
 * by reference id or geometry location id, so their settings survive a refresh. An exception after
 * SpaceSubSurfaces is cleared leaves the surface with no subsurfaces, and the error only goes to
 * debug output.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Elements.Geometry;
using RalveZo.Morphis.Direct3D.Layout;
using RalveZo.Morphis.Models.Abstract;
using RalveZo.Morphis.Models.Arch;
using RalveZo.Morphis.Models.Common;
using RalveZo.Morphis.Revit;
using RalveZo.Morphis.UI.LayoutGen;
using RalveZo.Revit.UI;
using RalveZo.Revit.Views;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Line = Elements.Geometry.Line;
using Path = RalveZo.Morphis.Models.Arch.Path;

namespace RalveZo.Morphis.Utilities.LayoutGen
{
    public static class GenerateLayout
    {
        /// <summary>
        /// Runs the four layout steps in sequence on the same SpaceSurface. Both path sets are
        /// refreshed and given layers before IntersectSubsurfacePaths receives the surface, and the
        /// subsurface list is only assigned at the end, so a throw in any step skips that
        /// assignment.
        /// </summary>
        public static void GenerateSolution(Autodesk.Revit.DB.Document doc, SpaceSurface spaceSurface, bool drawIsPaused)
        {
            try
            {
                // Keep a copy of the existing order of the surface's subsurfaces' ArrayOrientationIndices
                var previousArrayOrientationIndices = spaceSurface.SpaceSubSurfaces.Select(sss => sss.ArrayOrientationIndex).ToList();

                // The orientation indices were copied just above because this clear drops the only
                // place they are kept.
                spaceSurface.SpaceSubSurfaces.Clear();

                #region Step 1: Generate Paths From User Drawn Lines
                // While drawing is live, the cursor position becomes an extra trailing point, so
                // the segment still being drawn shows up in the layout.
                if (!drawIsPaused)
                {
                    var ElementId = new ElementId(spaceSurface.RevitLevelId);
                    var level = doc.GetElement(ElementId) as Autodesk.Revit.DB.Level;
                    // The level's elevation is passed so the cursor point is taken at the height
                    // of the surface's level; a missing level makes this throw into the catch
                    // below.
                    var cursorLocationXYZ = RevitState.UiApplication.ActiveUIDocument.CursorLocationAsXYZ(level.Elevation);
                    var additionalCursorPoint = cursorLocationXYZ.ToVector3();
                    UpdateUserPaths(spaceSurface,
                                    doc,
                                    additionalCursorPoint);
                }
                else
                {
                    // With drawing paused, no cursor point is passed, and the default zero vector
                    // means no preview segment is added.
                    UpdateUserPaths(spaceSurface,
                                    doc);
                }

                GenerateModules.GenerateLayersOnUserPaths(spaceSurface.UserDrawnPaths);
                #endregion

                #region Step 2: Add All PerimeterPaths That Were Set
                UpdatePerimeterPaths(spaceSurface, doc);

                foreach (var perimeterPath in spaceSurface.PerimeterPaths)
                {
                    // The first perimeter loop is treated as the exterior boundary, and every
                    // later loop is treated as interior.
                    var isInteriorPerimeter = !perimeterPath.Equals(spaceSurface.PerimeterPaths.First());

                    GenerateModules.GenerateModulesOnPerimeterPathLoop(perimeterPath, isInteriorPerimeter);
                }
                #endregion

                #region Step 3: Intersect User and Generate Paths
                var intersectPathsService = new IntersectSubsurfacePaths(spaceSurface);
                var spaceSubSurfaceOuterBoundaries = intersectPathsService.IntersectPathsAndCreateSubSurfaceLoops();
                #endregion

                #region Step 4: Create SpaceSubSurfaces
                var spaceSubSurfaceOuterBoundariesCopy = new List<List<Line>>();
                var interiorBoundaryLoops = new List<List<Line>>();
                foreach (var spaceSubSurfaceOuterBoundary in spaceSubSurfaceOuterBoundaries)
                {
                    // The hole check only runs when intersection yields more than one loop; a
                    // single loop is always kept as a subsurface.
                    if (spaceSubSurfaceOuterBoundaries.Count > 1)
                    {

                        // Each interior perimeter loop, from the second loop on, is reduced to the
                        // RawLayerLine1 of each path's last layer; these are the lines a hole loop
                        // from intersection is compared against.
                        var additionalPerimeterLoops = spaceSurface.PerimeterPaths.Skip(1).Select(p => p.Select(l => l.PathLayers.Last().RawLayerLine1));

                        // A loop that covers an interior perimeter loop is a hole, so it is
                        // collected for MakeSpaceSubSurfaces to attach rather than becoming a
                        // subsurface of its own.
                        if (IsSubLoopAnInteriorPerimeterLoop(spaceSubSurfaceOuterBoundary, additionalPerimeterLoops))
                        {
                            interiorBoundaryLoops.Add(spaceSubSurfaceOuterBoundary);
                            continue;
                        }
                    }

                    spaceSubSurfaceOuterBoundariesCopy.Add(spaceSubSurfaceOuterBoundary);
                }

                var innerArrayPathType = LayoutGdControlViewModel.Instance.SelectedInnerArrayPathTypeVM.PathType;
                var spaceSubSurfaces = MakeSpaceSubSurfaces(spaceSubSurfaceOuterBoundariesCopy,
                                                            interiorBoundaryLoops,
                                                            innerArrayPathType,
                                                            previousArrayOrientationIndices);
                #endregion

                spaceSurface.SpaceSubSurfaces = spaceSubSurfaces;
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                Debug.WriteLine($"eLAB: failed to generate a layout solution: {e.Message}");
            }
        }

        /// <summary>
        /// Builds one SpaceSubSurface per outer boundary, with the outer loop as the first
        /// BoundaryLines entry and any hole loops after it. Each hole is removed from the caller's
        /// interiorBoundaryLoops once attached, so it goes to the first subsurface that contains
        /// it. Holes that no boundary contains are not attached to any subsurface.
        /// </summary>
        private static List<SpaceSubSurface> MakeSpaceSubSurfaces(List<List<Line>> spaceSubSurfaceOuterBoundaries,
                                                       List<List<Line>> interiorBoundaryLoops,
                                                       PathType innerArrayPathType,
                                                       List<int> previousArrayOrientationIndices)
        {
            var spaceSubSurfaces = new List<SpaceSubSurface>();

            foreach (var spaceSubSurfaceOuterBoundary in spaceSubSurfaceOuterBoundaries)
            {
                var outerBoundaryLoop =
                    new List<List<LineBasedDataModel>> { spaceSubSurfaceOuterBoundary.Select(x => new LineBasedDataModel(x)).ToList() };

                // The polygon vertices are the start points of the lines, taken in order, so the
                // boundary lines are read as a chain running head to tail.
                var subSurfacePoly = new Elements.Geometry.Polygon(
                    spaceSubSurfaceOuterBoundary.Select(l => l.Start).ToList());

                // A snapshot is iterated because matched holes are removed from the list inside
                // the loop.
                foreach (var innerBoundaryLoop in interiorBoundaryLoops.ToList())
                {
                    if (DoesPolygonContainSubLoop(subSurfacePoly, innerBoundaryLoop))
                    {
                        outerBoundaryLoop.Add(innerBoundaryLoop.Select(x => new LineBasedDataModel(x)).ToList());
                        interiorBoundaryLoops.Remove(innerBoundaryLoop);
                    }
                }

                var spaceSubSurface = new SpaceSubSurface { BoundaryLines = outerBoundaryLoop };

                // Match the previous ordering of the subsurfaces i.e. its ArrayOrientationIndex
                var oldIndex = spaceSubSurfaceOuterBoundaries.IndexOf(spaceSubSurfaceOuterBoundary);
                // The subsurface at position i takes the index that position i had before. For
                // example, with two old indices and three new boundaries, the third subsurface
                // keeps its default ArrayOrientationIndex.
                if (oldIndex < previousArrayOrientationIndices.Count)
                {
                    spaceSubSurface.ArrayOrientationIndex = previousArrayOrientationIndices[oldIndex];
                }

                // Modules are generated only after BoundaryLines and the orientation index are
                // set, since the subsurface is passed in with both.
                GenerateModules.GenerateWithinSubSurface(spaceSubSurface, innerArrayPathType);

                spaceSubSurfaces.Add(spaceSubSurface);
            }

            return spaceSubSurfaces;
        }

        /// <summary>
        /// The other loop is turned into a polygon from its line starts in the same way as the
        /// outer boundary before the containment test.
        /// </summary>
        private static bool DoesPolygonContainSubLoop(Elements.Geometry.Polygon polygon, List<Line> otherLoop)
        {
            var otherPolygon = new Elements.Geometry.Polygon(otherLoop.Select(l => l.Start).ToList());
            return polygon.Contains(otherPolygon);
        }

        /// <summary>
        /// Returns true as soon as any interior perimeter loop matches the sub-loop, and false when
        /// the sequence is empty.
        /// </summary>
        private static bool IsSubLoopAnInteriorPerimeterLoop(IList<Line> subLoop, IEnumerable<IEnumerable<Line>> anyInteriorPerimeterLoops)
        {
            foreach (var perimeterAsLines in anyInteriorPerimeterLoops)
            {
                if (DoSubLoopsMatch(subLoop, perimeterAsLines))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Matches greedily: each sub-loop line removes the first still-unmatched perimeter line it
        /// overlaps within the tolerance. The loops match when every perimeter line was removed.
        /// For example, a four-line square perimeter and a sub-loop with four overlapping lines
        /// leave a count of 0 and return true. Sub-loop lines that overlap nothing do not affect
        /// the result.
        /// </summary>
        private static bool DoSubLoopsMatch(IList<Line> subLoop, IEnumerable<Line> interiorPerimeterLoop, double tolerance = 0.00001)
        {
            var interiorPerimeterLoopCopy = interiorPerimeterLoop.ToList();
            foreach (var subLoopLine in subLoop)
            {
                var overlapLine = interiorPerimeterLoopCopy.FirstOrDefault(l => subLoopLine.TryGetOverlap(l, tolerance, out Line _));
                if (overlapLine != null)
                {
                    interiorPerimeterLoopCopy.Remove(overlapLine);
                }
            }

            return interiorPerimeterLoopCopy.Count == 0;
        }

        /// <summary>
        /// Reconciles the stored perimeter loops with loops freshly read from the Revit input
        /// element. It removes paths whose segment index is gone, moves the paths that remain onto
        /// the new geometry, appends new paths and loops, and then sets path types according to the
        /// UI state.
        /// </summary>
        public static void UpdatePerimeterPaths(SpaceSurface spaceSurface, Autodesk.Revit.DB.Document doc)
        {
            var newPerimeterPathLoops = new List<List<Path>>();
            var revitInputElement = doc.GetElement(new ElementId(spaceSurface.RevitInputElementId));

            if (revitInputElement is Autodesk.Revit.DB.Architecture.Room room)
                newPerimeterPathLoops = GeneratePerimeterPaths(room);
            else if (revitInputElement is Autodesk.Revit.DB.FilledRegion filledRegion)
                newPerimeterPathLoops = GeneratePerimeterPaths(filledRegion);

            // No new loops means the element is missing, is neither a Room nor a FilledRegion, or
            // has no boundary; in each case the stored perimeter paths are left as they were.
            if (!newPerimeterPathLoops.Any())
                return;

            // Old and new loops are paired by position, and paths inside a loop by
            // RevitReferenceId, which is the segment's index within its loop rather than an
            // element id. Old loops past the new loop count, such as a removed column's, go.
            if (spaceSurface.PerimeterPaths.Count > newPerimeterPathLoops.Count)
                spaceSurface.PerimeterPaths.RemoveRange(newPerimeterPathLoops.Count, spaceSurface.PerimeterPaths.Count - newPerimeterPathLoops.Count);

            // For example, if a loop drops from six segments to four, the old paths with ids 4 and
            // 5 are removed from that loop.
            var loopId = 0;
            foreach (var perimeterLoop in spaceSurface.PerimeterPaths)
            {
                if (newPerimeterPathLoops.Count <= loopId)
                    break;

                var newLoopIds = newPerimeterPathLoops[loopId].Select(p => p.RevitReferenceId).ToList();
                perimeterLoop.RemoveAll(x => !newLoopIds.Contains(x.RevitReferenceId));

                loopId++;
            }

            //Remove all that are in New Paths in Spacesurface.SolutionPaths
            {
                // Each surviving old path takes the new path with the same id out of the new list
                // and copies its endpoints. The old Path object keeps its type and other settings,
                // and its selection geometry is rebuilt only when the line actually moved.
                loopId = 0;
                foreach (var perimeterLoop in spaceSurface.PerimeterPaths)
                {
                    if (newPerimeterPathLoops.Count <= loopId)
                        break;

                    foreach (var oldPath in perimeterLoop)
                    {
                        var newPath = newPerimeterPathLoops[loopId].FirstOrDefault(x => x.RevitReferenceId == oldPath.RevitReferenceId);
                        if (newPath != null)
                        {
                            newPerimeterPathLoops[loopId].Remove(newPath);

                            //Update oldPath location
                            if (!oldPath.Line.Equals(newPath.Line))
                            {
                                oldPath.Line.Start = newPath.Line.Start;
                                oldPath.Line.End = newPath.Line.End;
                                oldPath.GenerateSelectionGeometry();
                            }
                        }
                    }

                    loopId++;
                }
            }

            //Add all new Paths to the Spacesurface.SolutionPaths
            loopId = 0;
            foreach (var loopPath in newPerimeterPathLoops)
            {
                // A new loop with no counterpart at this position is appended whole, and loopId
                // advances past it, so each further new loop is appended as well.
                if (spaceSurface.PerimeterPaths.Count < loopId + 1 || !spaceSurface.PerimeterPaths.Any())
                {
                    spaceSurface.PerimeterPaths.Add(loopPath);
                    loopId++;
                }
                else
                {
                    // Ids are checked against the stored loop again, so a path is only appended
                    // when no stored path in that loop has its segment index.
                    var perimeterIds = spaceSurface.PerimeterPaths[loopId].Select(p => p.RevitReferenceId).ToList();
                    foreach (var path in loopPath)
                    {
                        if (!perimeterIds.Contains(path.RevitReferenceId))
                        {
                            spaceSurface.PerimeterPaths[loopId].Add(path);
                        }
                    }

                    loopId++;
                }
            }

            //Update the PathType if it was changed in the UI or was not set
            if (!LayoutGdControlViewModel._hasPerimeterPaths)
            {
                // With perimeter paths turned off in the UI, every perimeter path gets a
                // placeholder type named "None" with a single layer.
                var nonePathType = new PathType("None");
                nonePathType.Layers = new List<PathLayerType> { new PathLayerType("LayerNone", nonePathType, 0) };

                spaceSurface.PerimeterPaths.ForEach(p => p.ForEach(x => x.PathType = nonePathType));
                return;
            }

            // Only paths still carrying a type named "None" pick up the selected perimeter type;
            // paths with any other type keep it.
            var perimeterPathType = LayoutGdControlViewModel.Instance.SelectedPerimeterPathTypeVM.PathType;

            spaceSurface.PerimeterPaths.ForEach(p => p.ForEach(x =>
            {
                if (x.PathType.Name == "None")
                    x.PathType = perimeterPathType;
            }));
        }

        /// <summary>
        /// Reconciles UserDrawnPaths with the paths rebuilt from the click lists. Plain user-drawn
        /// paths are keyed by geometry location id, and linked paths by their Revit element id, so
        /// a linked path follows its Revit line when that line moves.
        /// </summary>
        public static void UpdateUserPaths(SpaceSurface spaceSurface, Autodesk.Revit.DB.Document doc, Vector3 additionalCursorPoint = new Vector3(), double smallestLineTolerance = 1 / 12d)
        {
            var pathsFromDrawLayout = GenerateUpdatedUserDrawnPaths(spaceSurface, doc, additionalCursorPoint);

            //Remove all Paths if there are no Clicks anymore
            if (!pathsFromDrawLayout.Any())
            {
                // With no paths left from clicks, every stored user path is dropped, linked ones
                // included.
                spaceSurface.UserDrawnPaths.Clear();
                return;
            }

            //Remove all that are not in Spacesurface.SolutionPaths
            var newPathIds = pathsFromDrawLayout.Where(x => x.PathUsage == PathUsage.UserDrawn).Select(p => p.GenerateGeometryLocationId()).ToList();
            // Only plain user-drawn paths are removed here; linked paths are removed in
            // GenerateUpdatedUserDrawnPaths when their Revit line can no longer be read.
            spaceSurface.UserDrawnPaths.RemoveAll(x => !newPathIds.Contains(x.GenerateGeometryLocationId()) && x.PathUsage == PathUsage.UserDrawn);

            foreach (var oldPath in spaceSurface.UserDrawnPaths)
            {
                var newPath = oldPath.PathUsage == PathUsage.UserDrawnLinked ? 
                    pathsFromDrawLayout.FirstOrDefault(x => x.RevitReferenceId == oldPath.RevitReferenceId) : 
                    pathsFromDrawLayout.FirstOrDefault(x => x.GenerateGeometryLocationId() == oldPath.GenerateGeometryLocationId());

                if (newPath != null)
                {
                    // Taking out the matched path leaves only unmatched paths in the list for the
                    // add step below.
                    pathsFromDrawLayout.Remove(newPath);

                    //Update oldPath location
                    if (!oldPath.Line.Equals(newPath.Line))
                    {
                        oldPath.Line.Start = newPath.Line.Start;
                        oldPath.Line.End = newPath.Line.End;
                        oldPath.GenerateSelectionGeometry();
                    }
                }
            }

            //Add all new Paths to the Spacesurface.SolutionPaths
            if (!pathsFromDrawLayout.Any())
                return;

            var ids = spaceSurface.UserDrawnPaths.Select(p => p.RevitReferenceId).ToList();
            var geometryIds = spaceSurface.UserDrawnPaths.Select(p => p.GenerateGeometryLocationId()).ToList();

            foreach (var path in pathsFromDrawLayout)
            {
                // The justification currently selected in the UI is applied only to paths being
                // added, so stored paths keep theirs.
                path.PathJustification = LayoutGdControlViewModel.Instance.SelectedUserDrawnPathJustification;

                // A linked path with an unseen element id is added. Any other path, including a
                // linked one whose id is already stored, is added only when its geometry location
                // id is new.
                if (path.PathUsage == PathUsage.UserDrawnLinked && !ids.Contains(path.RevitReferenceId))
                    spaceSurface.UserDrawnPaths.Add(path);
                else if (!geometryIds.Contains(path.GenerateGeometryLocationId()))
                    spaceSurface.UserDrawnPaths.Add(path);
            }
        }

        /// <summary>
        /// Reads the room's boundary at the finish face, giving one path loop per boundary segment
        /// list, in the order Revit returns them. An empty or null boundary returns no loops.
        /// </summary>
        private static List<List<Path>> GeneratePerimeterPaths(Autodesk.Revit.DB.Architecture.Room room)
        {
            var boundaryOptions = new SpatialElementBoundaryOptions
            {
                SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish,
                StoreFreeBoundaryFaces = true
            };

            var roomBoundary = room.GetBoundarySegments(boundaryOptions);
            if (roomBoundary == null || roomBoundary.Count < 1)
            {
                return new List<List<Path>>();
            }

            var perimeterPathType = LayoutGdControlViewModel.Instance.SelectedPerimeterPathTypeVM.PathType;
            var perimeterPathLoops = new List<List<Path>>();

            foreach (var boundarySegments in roomBoundary)
            {
                var perimeterPaths = MakePerimeterPathsFromRevitLines(boundarySegments
                    .Select(b => b.GetCurve()).ToList(), perimeterPathType, room.Id.IntegerValue);

                perimeterPathLoops.Add(perimeterPaths);
            }

            return perimeterPathLoops;
        }

        /// <summary>
        /// Builds one path loop per filled region boundary loop. Only the first loop is flipped,
        /// when needed, so that it runs counterclockwise as seen from the owner view's direction;
        /// the other loops keep their given winding.
        /// </summary>
        private static List<List<Path>> GeneratePerimeterPaths(Autodesk.Revit.DB.FilledRegion filledRegion)
        {
            var boundaries = filledRegion.GetBoundaries();
            if (boundaries == null || boundaries.Count < 1)
            {
                return new List<List<Path>>();
            }

            var perimeterPathType = LayoutGdControlViewModel.Instance.SelectedPerimeterPathTypeVM.PathType;
            var viewDir = filledRegion.GetViewDirectionForOwnerView();
            var perimeterPathLoops = new List<List<Path>>();

            foreach (var curveLoop in boundaries)
            {
                if (curveLoop == boundaries.First() && !curveLoop.IsCounterclockwise(viewDir))
                    curveLoop.Flip();

                var perimeterPaths = MakePerimeterPathsFromRevitLines(curveLoop, perimeterPathType, filledRegion.Id.IntegerValue);
                perimeterPathLoops.Add(perimeterPaths);
            }

            return perimeterPathLoops;
        }

        private static List<Path> MakePerimeterPathsFromRevitLines(CurveLoop outerMostLoop, PathType perimeterPathType, int elementId)
        {
            return MakePerimeterPathsFromRevitLines(outerMostLoop.ToList(), perimeterPathType, elementId);
        }

        /// <summary>
        /// Converts the curves to lines and numbers the resulting paths 0, 1, 2 and so on in curve
        /// order. UpdatePerimeterPaths pairs old and new paths by that number.
        /// </summary>
        private static List<Path> MakePerimeterPathsFromRevitLines(IList<Autodesk.Revit.DB.Curve> orderedCurveList, PathType perimeterPathType, int elementId)
        {
            var perimeterPaths = new List<Path>();

            // With perimeter paths turned off, the paths get a placeholder type named "None",
            // which UpdatePerimeterPaths replaces with the selected type once perimeter paths are
            // enabled.
            if (!LayoutGdControlViewModel._hasPerimeterPaths)
            {
                perimeterPathType = new PathType("None")
                {
                    Layers = new List<PathLayerType> { new PathLayerType("LayerNone", perimeterPathType, 0) }
                };
            }

            var refId = 0;
            foreach (var hyparLine in orderedCurveList.ToHyparLines())
            {
                var p = new Path(hyparLine.Start, hyparLine.End, perimeterPathType, PathUsage.Perimeter) { RevitReferenceId = refId};
                perimeterPaths.Add(p);
                refId++;
            }

            return perimeterPaths;
        }

        /// <summary>
        /// Turns each click list with at least two points into one path per consecutive pair of
        /// points. Pairs at or under smallestLineTolerance apart are skipped; for example, points
        /// at x = 0, 0.05 and 5 with the default 1/12 drop the first pair and keep the segment from
        /// 0.05 to 5.
        /// </summary>
        public static List<Path> GenerateUpdatedUserDrawnPaths(SpaceSurface spaceSurface, Autodesk.Revit.DB.Document doc, Vector3 additionalCursorPoint = new Vector3(), double smallestLineTolerance = 1 / 12d)
        {
            var paths = new List<Path>();
            var canvasLayer = DrawLayoutCache.Instance.GetDrawCacheFromSpaceSurface(spaceSurface);
            var clickedPaths = canvasLayer.LayoutDrawingServer.ClickedPathPointsList;

            if (!clickedPaths.Any())
                return paths;

            var toRemove = new List<ClickedPathPoints>();
            foreach (var clickedPath in clickedPaths)
            {
                if (clickedPath.ClickedPoints.Count < 2)
                    continue;

                // A list that was picked from a Revit line re-reads that line first; if this
                // fails, the list is queued so that it and its stored path are removed after the
                // loop, outside the enumeration.
                if (clickedPath.ClickedPointsAreFromRevitLine && !clickedPath.UpdatePointsToMatchRevitLine())
                {
                    toRemove.Add(clickedPath);
                }
                else
                {
                    for (var i = 1; i < clickedPath.ClickedPoints.Count; i++)
                    {
                        var start = clickedPath.ClickedPoints[i - 1];
                        var end = clickedPath.ClickedPoints[i];

                        if (start.DistanceTo(end) <= smallestLineTolerance)
                            continue;

                        var p = new Path(clickedPath.ClickedPoints[i - 1],
                            clickedPath.ClickedPoints[i],
                            clickedPath.PathType,
                            clickedPath.Usage)
                        {
                            RevitReferenceId = clickedPath.Usage == PathUsage.UserDrawnLinked ? clickedPath.PickedLineElementId.IntegerValue : 0
                        };
                        paths.Add(p);
                    }
                }
            }

            foreach (var clickedPath in toRemove)
            {
                canvasLayer.LayoutDrawingServer.ClickedPathPointsList.Remove(clickedPath);
                var path = canvasLayer.SpaceSurface.UserDrawnPaths.FirstOrDefault(x => x.RevitReferenceId == clickedPath.PickedLineElementId.IntegerValue);
                if (path != null)
                    canvasLayer.SpaceSurface.UserDrawnPaths.Remove(path);
            }

            // A zero vector means no cursor point was given, so only a real cursor position adds
            // the preview segment from the last click, when any click list is left.
            if (additionalCursorPoint != new Vector3() && clickedPaths.Any() && clickedPaths.Last().ClickedPoints.Any())
            {
                // The preview segment starts at the last point of the last click list and is
                // skipped when the cursor is within the tolerance of that point.
                var start = clickedPaths.Last().ClickedPoints.Last();
                if (start.DistanceTo(additionalCursorPoint) > smallestLineTolerance)
                {
                    var p = new Path(clickedPaths.Last().ClickedPoints.Last(),
                        additionalCursorPoint,
                        clickedPaths.Last().PathType,
                        clickedPaths.Last().Usage);

                    paths.Add(p);
                }
            }
            
            return paths;
        }
    }
}
