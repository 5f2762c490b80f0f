/*
 * Runs interactive sketching of a layout on a Revit level and renders it in a 3D overlay. Mouse
 * and keyboard hooks put clicked points and the cursor position into the LayoutDrawingServer.
 * DrawJig then regenerates the SpaceSurface solution, and DrawSolution turns its lines, point
 * markers and module solids into render lists on that server. The shared drawIsPaused flag
 * separates active sketching from a paused display: Escape, Enter or a finished single-segment
 * click sets it and redraws. In edit mode or while MorphisState is SelectingArrayOrientation,
 * clicks go to highlight and selection logic instead of point capture. UpdateUiMetrics counts
 * module instances per type for the view model.
 */
using Autodesk.Revit.DB;
using Elements.Geometry;
using Elements.Geometry.Solids;
using RalveZo.Morphis.Direct3D.Core;
using RalveZo.Morphis.Models.Abstract;
using RalveZo.Morphis.Models.Arch;
using RalveZo.Morphis.Models.Common;
using RalveZo.Morphis.Revit;
using RalveZo.Morphis.State;
using RalveZo.Morphis.UI.AppSettings;
using RalveZo.Morphis.UI.LayoutGen;
using RalveZo.Morphis.Utilities;
using RalveZo.Morphis.Utilities.LayoutGen;
using RalveZo.Revit.UI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Transform = Elements.Geometry.Transform;

namespace RalveZo.Morphis.Direct3D.Layout
{
    public class DrawLayout : DrawBase
    {
        public LayoutDrawingServer LayoutDrawingServer { get; set; }
        /// <summary>
        /// Must be assigned before any jig or input handler runs, because those members dereference
        /// it without a null check.
        /// </summary>
        public SpaceSurface SpaceSurface { get; set; }

        #region Constructor

        public DrawLayout(
            Autodesk.Revit.UI.UIApplication uiApplication,
            LayoutDrawingServer layoutDrawingServer) : base(uiApplication, layoutDrawingServer, RevitState.RevitWindowHandle)
        {
            LayoutDrawingServer = layoutDrawingServer;
            // The drawing starts paused, so the Escape and Enter handlers do nothing until
            // sketching is resumed.
            drawIsPaused = true;
        }

        #endregion

        public override void DrawJig(bool usePredefinedInput = false)
        {
            // Regenerates the layout and refills the server's line and solid lists first, because
            // DrawHighlightsProcess returns early when LinesToRender is empty.
            DrawJigProcess(HostApplication.ActiveUIDocument.Document, LayoutDrawingServer, SpaceSurface, drawIsPaused);

            if (isInEditMode)
            {
                DrawHighlightsProcess(SpaceSurface);
            }

            if (MorphisState.Current == AppState.SelectingArrayOrientation)
            {
                DrawHighlightsProcess(SpaceSurface);
            }
        }

        public override void EditJig()
        {
            // Hooks are attached here rather than in the constructor, so input is only captured
            // once editing starts.
            SubscribeToUserActivityHooks();
            SpaceSurface.AllPaths.Select(path => path.UiStateGeometry).ToList();
            DrawHighlightsProcess(SpaceSurface);
        }

        public void DrawArrayOrientationSelectionJig()
        {
            SubscribeToUserActivityHooks();
            DrawHighlightsProcess(SpaceSurface);
        }

        public override void OnKeyPressActivity(object sender, KeyPressEventArgs e)
        {
            try
            {
                if (!RevitWindowIsActive())
                {
                    e.Handled = false;
                    return;
                }

                // handle keypress events while in utility mode.
                if (MorphisState.Current == AppState.SelectingArrayOrientation)
                {
                    if (e.KeyChar == (char)Keys.Escape)
                    {
                        // Escape in this mode calls the same view-model handler that the toolbar
                        // uses to leave orientation selection.
                        LayoutGdControlViewModel.SelectArrayOrientation_OnClick();
                    }

                    // The key is marked handled and the method returns, so Escape here never
                    // reaches the sketch-cancel branch below.
                    e.Handled = true;
                    return;
                }

                // redraw outputs if user presses escape key
                if (LayoutDrawingServer != null && e.KeyChar == (char)Keys.Escape)
                {
                    // Once paused, repeated Escape presses are ignored, so the clicked points are
                    // cleared only once.
                    if (drawIsPaused) { return; }

                    // Only the last path's clicked points are discarded; earlier finished paths
                    // keep theirs.
                    LayoutDrawingServer.ClickedPathPointsList.Last().ClickedPoints.Clear();
                    drawIsPaused = true;
                    PauseJig();
                    // clear any unfinished lines
                    DrawSolution(SpaceSurface, LayoutDrawingServer);
                    HostApplication.ActiveUIDocument.RefreshActiveView();
                }

                // process completed lines if user presses return/enter key
                if (LayoutDrawingServer != null && e.KeyChar == (char)Keys.Enter)
                {
                    if (drawIsPaused) { return; }

                    // Unlike Escape, Enter keeps the clicked points and only pauses and redraws,
                    // which leaves the sketched lines in place.
                    drawIsPaused = true;
                    PauseJig();
                    DrawSolution(SpaceSurface, LayoutDrawingServer);
                    HostApplication.ActiveUIDocument.RefreshActiveView();
                }
                e.Handled = false;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("On Key Press Activity", "Error: " + ex.Message);
            }
        }

        public override void OnMouseActivity(object sender, MouseEventArgs e)
        {
            try
            {
                if (!RevitWindowIsActive()) { return; }

                if (!isInEditMode && MorphisState.Current != AppState.SelectingArrayOrientation)
                {
                    try
                    {
                        var elementId = new ElementId(SpaceSurface.RevitLevelId);
                        var level = HostApplication.ActiveUIDocument.Document.GetElement(elementId) as Level;
                        // The screen cursor is projected onto the plane at the level's elevation,
                        // so clicked points lie on the level being drawn.
                        var cursorLocationAsVector3 = UIUtil.CursorLocationAsXYZ(HostApplication.ActiveUIDocument, level.Elevation).ToVector3();

                        // left mouse button up
                        if (LayoutDrawingServer != null && e.Clicks > 0 && e.Button == MouseButtons.Left)
                        {
                            // Each left click appends the projected point to the path currently
                            // being sketched, which is the last entry in the list.
                            LayoutDrawingServer.ClickedPathPointsList.Last().ClickedPoints.Add(cursorLocationAsVector3);

                            /// Remove mouse cursor point from space surface when left mouse button is up.
                            LayoutDrawingServer.CursorPoint = null;

                            // When connected paths are off, the second click finishes a single
                            // segment. The last user-drawn line's end is moved to the click, and
                            // sketching pauses and redraws. In connected mode the points keep
                            // accumulating until Enter or Escape.
                            if (!LayoutGdControlViewModel.DrawConnectedPath && LayoutDrawingServer.ClickedPathPointsList.Last().ClickedPoints.Count > 1)
                            {
                                SpaceSurface.UserDrawnPaths.Last().Line.End = cursorLocationAsVector3;
                                drawIsPaused = true;
                                PauseJig();
                                DrawSolution(SpaceSurface, LayoutDrawingServer);
                                HostApplication.ActiveUIDocument.RefreshActiveView();
                            }
                        }
                        // update mouse cursor point in space surface
                        else if (LayoutDrawingServer != null)
                        {
                            // Any non-click mouse event moves the live cursor point and triggers a
                            // full regenerate and redraw. The module counts in the UI follow the
                            // rubber-band preview.
                            LayoutDrawingServer.CursorPoint = cursorLocationAsVector3;
                            DrawJig(false);
                            UpdateUiMetrics(SpaceSurface);
                            HostApplication.ActiveUIDocument.RefreshActiveView();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors while drawing are written to the debug output only, and not sent
                        // to analytics like the outer handler does.
                        var errorMessage = ex.Message;
                        Debug.WriteLine("Layout: " + errorMessage);
                    }
                }
                else if (MorphisState.Current == AppState.SelectingArrayOrientation)
                {
                    // Highlights are recomputed on every mouse event, so the edge under the cursor
                    // is highlighted before any click.
                    DrawHighlightsProcess(SpaceSurface);
                    HostApplication.ActiveUIDocument.RefreshActiveView();
                    if (e.Clicks > 0 && e.Button == MouseButtons.Left)
                    {
                        var orientationSelected = false;
                        // Only the first highlighted boundary edge is taken, and both loops stop
                        // there. For example, if edge 2 of the first sub-surface is highlighted,
                        // that sub-surface's ArrayOrientationIndex becomes 2 and no other
                        // sub-surface changes.
                        foreach (var ss in SpaceSurface.SpaceSubSurfaces)
                        {
                            for (int i = 0; i < ss.BoundaryLoop.Count; i++)
                            {
                                if (ss.BoundaryLoop[i].UiState == DataModelUiState.highlighted)
                                {
                                    ss.ArrayOrientationIndex = i;
                                    orientationSelected = true;
                                    break;
                                }
                            }
                            if (orientationSelected) { break; }
                        }

                        // The mode is left only when an edge was actually chosen. A click on empty
                        // space keeps orientation selection active.
                        if (orientationSelected)
                        {
                            LayoutGdControlViewModel.SelectArrayOrientation_OnClick();
                        }

                        HostApplication.ActiveUIDocument.RefreshActiveView();
                    }
                }
                else
                {
                    if (LayoutDrawingServer != null && e.Clicks > 0 && e.Button == MouseButtons.Left && RevitWindowIsActive())
                    {
                        // Iterates over a copied list. The highlighted path becomes selected and
                        // is published to the view model. Every other path that is not already
                        // none is reset to none, so a previous selection is dropped.
                        foreach (var path in SpaceSurface.AllPaths.ToList())
                        {
                            if (path.UiState == DataModelUiState.highlighted)
                            {
                                path.UiState = DataModelUiState.selected;
                                LayoutGdControlViewModel.Instance.SelectedPath = path;
                            }
                            else if (path.UiState != DataModelUiState.none)
                            {
                                path.UiState = DataModelUiState.none;
                            }
                        }
                        HostApplication.ActiveUIDocument.RefreshActiveView();
                    }
                    DrawHighlightsProcess(SpaceSurface);
                    HostApplication.ActiveUIDocument.RefreshActiveView();
                }
            }
            catch (Exception exception)
            {
                Debug.WriteLine(exception.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("On Mouse Activity", "Error: " + exception.Message);
            }
        }

        public void DrawSolution(SpaceSurface spaceSurf, LayoutDrawingServer layoutDrawingServer)
        {
            var planId = spaceSurf.RevitLevelId;
            // Rendering is skipped entirely for a level id of -1 or 0.
            if (planId == -1 || planId == 0) { return; }
            // The refresh flag is raised on the cached active drawing's server, even when the
            // layoutDrawingServer argument is null and nothing else is assigned.
            DrawLayoutCache.Instance.ActiveDrawing.DrawingServer.NeedsRefresh = true;

            var linesToRender = new List<Elements.Geometry.Line>();
            if (DisplaySettingsViewModel._renderLines)
            {
                // While sketching is active, the surface is asked for its in-progress lines as
                // well.
                linesToRender = spaceSurf
                    .GetLinesForDirectContext3dRender(!drawIsPaused)
                    .ToList();
                // X markers are drawn for every clicked point across all paths, taken from the
                // cached active drawing's server.
                var uiPoints = DrawLayoutCache.Instance.ActiveDrawing.LayoutDrawingServer.ClickedPathPointsList.SelectMany(l => l.ClickedPoints).ToList();
                linesToRender.AddRange(GenerateXsFromPoints(uiPoints));

                // The temporary intersection points and the live cursor marker appear only while
                // sketching is active.
                if (!drawIsPaused)
                {
                    linesToRender.AddRange(GenerateXsFromPoints(spaceSurf.tempIntersectionPoints));
                    var cursorPoint = new List<Vector3>() { UIUtil.CursorLocationAsXYZ(DrawLayoutCache.Instance.ActiveDrawing.HostApplication.ActiveUIDocument).ToVector3() };
                    linesToRender.AddRange(GenerateXsFromPoints(cursorPoint));
                }
            }

            var solidsToRender = new List<RenderableSolid>();
            if (DisplaySettingsViewModel._renderSolids)
            {
                // Each perimeter is itself a collection of paths. Solids are gathered from every
                // module in every layer of every path, then from each sub-surface's paths.
                foreach (var perimeter in spaceSurf.PerimeterPaths)
                {
                    var perimeterSolids = perimeter
                        .SelectMany(p => p.PathLayers
                            .SelectMany(l => l.Modules.Select(m => m.Solid)))
                        .ToList();
                    solidsToRender.AddRange(perimeterSolids);
                }
                foreach (var ss in spaceSurf.SpaceSubSurfaces)
                {
                    var ssSolids = ss.Paths.SelectMany(p => p.PathLayers.SelectMany(l => l.Modules.Select(m => m.Solid)));
                    solidsToRender.AddRange(ssSolids);
                }
            }

            // The geometry is collected first, but nothing is written when there is no server to
            // receive it.
            if (layoutDrawingServer == null) { return; }

            // assign sketch lines and solids to DLS
            layoutDrawingServer.LinesToRender.Clear();
            layoutDrawingServer.SolidsToRender.Clear();

            var renderableLines = new List<RenderableLine>();
            foreach (var line in linesToRender)
            {
                // Each line is wrapped with the default value for its second constructor argument.
                renderableLines.Add(new RenderableLine(line, default));
            }

            layoutDrawingServer.LinesToRender
                .AddRange(renderableLines);
            layoutDrawingServer.SolidsToRender.AddRange(solidsToRender);
        }

        private void DrawJigProcess(
            Document doc,
            LayoutDrawingServer layoutDrawingServer,
            SpaceSurface sSurf,
            bool drawPaused)
        {
            if (layoutDrawingServer == null) { return; }

            // The lists are cleared before regeneration, so stale geometry is gone even if the
            // call below throws.
            LayoutDrawingServer.LinesToRender.Clear();
            LayoutDrawingServer.SolidsToRender.Clear();

            /// Generate the layout spaceSurface 
            GenerateLayout.GenerateSolution(doc, sSurf, drawPaused);

            /// Add the space surface to the DLS
            DrawSolution(sSurf, layoutDrawingServer);
        }

        private void DrawHighlightsProcess(SpaceSurface sSurf)
        {
            // Highlights depend on a prior DrawSolution having filled LinesToRender. With no lines
            // there, nothing is highlighted.
            if (LayoutDrawingServer == null || !LayoutDrawingServer.LinesToRender.Any())
            {
                return;
            }

            // Reset on every call, so highlights from a previous mode or cursor position never
            // linger.
            LayoutDrawingServer.SolidsHighlightsToRender = new List<RenderableSolid>();
            var drawableObjects = new List<LineBasedDataModel>();
            // In edit mode the candidates are all paths. In orientation selection they are the
            // sub-surfaces' boundary edges. In any other state the list stays empty, so no
            // highlight solids are set.
            if (isInEditMode)
            {
                drawableObjects = sSurf.AllPaths.Select(p => p as LineBasedDataModel).ToList();
            }
            else if (MorphisState.Current == AppState.SelectingArrayOrientation)
            {
                drawableObjects = sSurf.SpaceSubSurfaces.SelectMany(ss => ss.BoundaryLoop).ToList();
            }

            ProcessIntersectWithCursor(HostApplication.ActiveUIDocument.ActiveView, drawableObjects);
            // After the cursor test runs against the active view, each candidate's UiStateGeometry
            // is collected as a highlight solid.
            var highlightedSolids = drawableObjects.Select(x => x.UiStateGeometry).ToList();
            if (highlightedSolids.Any())
            {
                LayoutDrawingServer.SolidsHighlightsToRender = highlightedSolids;
            }
        }

        private static IEnumerable<Elements.Geometry.Line> GenerateXsFromPoints(
            List<Vector3> points,
            double size = 0.25)
        {
            var xs = new List<Elements.Geometry.Line>();

            // Each point becomes two crossing diagonals of half-width size in the XY plane. For p
            // = (10, 5, 0) and size 0.25, the lines are (10.25, 5.25, 0) to (9.75, 4.75, 0) and
            // (9.75, 5.25, 0) to (10.25, 4.75, 0). An empty list gives no lines.
            foreach (var p in points)
            {
                var p1 = new Vector3(size, size, 0);
                var p2 = new Vector3(-size, -size, 0);
                var p3 = new Vector3(-size, size, 0);
                var p4 = new Vector3(size, -size, 0);

                var transform = new Transform();
                transform.Move(p);

                p1 = transform.OfPoint(p1);
                p2 = transform.OfPoint(p2);
                p3 = transform.OfPoint(p3);
                p4 = transform.OfPoint(p4);

                xs.Add(new Elements.Geometry.Line(p1, p2));
                xs.Add(new Elements.Geometry.Line(p3, p4));
            }
            return xs;
        }

        public static void UpdateUiMetrics(SpaceSurface spaceSurface)
        {
            // A null surface is ignored rather than wrapped into a list.
            if (spaceSurface == null) { return; }

            UpdateUiMetrics(new List<SpaceSurface>() { spaceSurface });
        }

        public static void UpdateUiMetrics(List<SpaceSurface> spaceSurfaces)
        {
            /// Cannot proceed if space surfaces is empty
            if (!spaceSurfaces.Any()) { return; }

            // Paths are gathered from perimeters, sub-surfaces and user-drawn paths alike, so
            // modules on any of them are counted.
            var paths = spaceSurfaces.SelectMany(s => s.PerimeterPaths).SelectMany(x => x).ToList();
            paths.AddRange(spaceSurfaces.SelectMany(s => s.SpaceSubSurfaces).SelectMany(x => x.Paths).ToList());
            paths.AddRange(spaceSurfaces.SelectMany(s => s.UserDrawnPaths));

            foreach (var module in LayoutGdControlViewModel.Instance.ModuleTypeViewModels)
            {
                // Each module type is counted over every layer of every path. For example, two
                // paths that each have one layer with three modules of type A give an
                // InstanceCount of 6 for A. A type with no modules gets 0.
                int moduleInstanceCount = 0;
                foreach (var path in paths)
                {
                    foreach (var layer in path.PathLayers)
                    {
                        moduleInstanceCount += layer.Modules
                            .Where(x => x.Type == module.GetModuleType())
                            .Count();
                    }
                }
                module.InstanceCount = moduleInstanceCount;
            }
        }

        #region Private Methods

        private void SubscribeToUserActivityHooks()
        {
            // Each call creates a new hook with both constructor flags true and wires the mouse
            // and key handlers to it.
            UserActivityHook = new UserActivityHook(true, true);
            UserActivityHook.OnMouseActivity += OnMouseActivity;
            UserActivityHook.KeyPress += OnKeyPressActivity;
        }



        #endregion
    }
}
