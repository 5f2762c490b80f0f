/*
 * A DrawingServer whose geometry is whatever the caller places in LinesToRender, SolidsToRender
 * and SolidsHighlightsToRender. The base class reads these lists through the Prepare overrides
 * when it rebuilds buffers, so changes show once NeedsRefresh is set, or for highlights on the
 * next frame in edit mode. It draws in every view and reports a bounding box taken from its first
 * line.
 */
using System.Collections.Generic;

using Autodesk.Revit.DB.DirectContext3D;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using Elements.Geometry;
using RalveZo.Morphis.Direct3D.Core;
using RalveZo.Morphis.Models.Arch;
using Element = Autodesk.Revit.DB.Element;
using RalveZo.Morphis.State;
using RalveZo.Morphis.Utilities;
using RalveZo.Revit.Extensions;
using Color = System.Windows.Media.Color;

namespace RalveZo.Morphis.Direct3D.Layout
{
    public class LayoutDrawingServer : DrawingServer
    {
        public List<RenderableLine> LinesToRender { get; set; } = new List<RenderableLine>();
        public List<RenderableSolid> SolidsToRender { get; set; } = new List<RenderableSolid>();
        public List<RenderableSolid> SolidsHighlightsToRender { get; set; } = new List<RenderableSolid>();
        public List<ClickedPathPoints> ClickedPathPointsList { get; set; } = new List<ClickedPathPoints>();
        public Vector3? CursorPoint { get; set; }

        public LayoutDrawingServer(UIApplication uiapp) : base(uiapp)
        { }

        public override List<RenderableLine> PrepareLines()
        {
            // The list itself is returned, so the base reads the caller's current contents at
            // rebuild time.
            return LinesToRender;
        }

        public override List<RenderableSolid> PrepareSolids()
        {
            return SolidsToRender;
        }

        public override List<RenderableSolid> PrepareHighlightSolids()
        {
            return SolidsHighlightsToRender;
        }

        public override string GetName()
        {
            return "Layout Drawing Server";
        }

        public override string GetDescription()
        {
            return "Layout Drawing Server";
        }

        /// <summary>
        /// Overrides the base check, so drawing is not limited to views of the active document.
        /// </summary>
        public override bool CanExecute(View view)
        {
            return true;
        }

        public override Outline GetBoundingBox(View view)
        {
            // Example: a first line from (10,5,0) to (0,0,0) gives an outline from (0,0,0) to
            // (10,5,0), its ends sorted per axis.
            if (LinesToRender.Count > 0)
            {
                // Only the first line is used; other lines and all solids do not widen the
                // outline.
                XYZ start = LinesToRender[0].Line.Start.ToXYZ(), end = LinesToRender[0].Line.End.ToXYZ();
                return new Outline(new XYZ(System.Math.Min(start.X, end.X), System.Math.Min(start.Y, end.Y), System.Math.Min(start.Z, end.Z)),
                    new XYZ(System.Math.Max(start.X, end.X), System.Math.Max(start.Y, end.Y), System.Math.Max(start.Z, end.Z)));
            }
            else
                return null;
        }
    }
}
