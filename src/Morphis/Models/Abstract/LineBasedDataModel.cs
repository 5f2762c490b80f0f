/*
 * Wraps an Elements line with a colored cylinder used for picking in the 3D view, and rebuilds
 * that cylinder whenever the UI state changes. The UiState setter swaps the cached cylinder before
 * it stores the new state. The UiStateGeometry getter builds a default cylinder on first read, so
 * both share the selectionGeometry field. GenerateGeometryLocationId turns the two endpoints into
 * an integer key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elements.Geometry;
using RalveZo.Morphis.Direct3D.Core;
using RalveZo.Morphis.Models.Common;
using RalveZo.Morphis.Utilities;
using RalveZo.Revit.Extensions;

namespace RalveZo.Morphis.Models.Abstract
{
    public class LineBasedDataModel
    {
        #region private fields

        private DataModelUiState _uiState;
        private RenderableSolid selectionGeometry;
        #endregion

        public Line Line { get; set; }

        /// <summary>
        /// Data Model UI State which will trigger geometry selection update on the particular model
        /// </summary>
        public DataModelUiState UiState
        {
            get
            {
                return _uiState;
            }
            set
            {
                UpdateUiStateColor(value);
                _uiState = value;
            }
        }
        /// <summary>
        /// Built on first read. Setting it to null makes the next read rebuild the default,
        /// unselected cylinder.
        /// </summary>
        public RenderableSolid UiStateGeometry
        {
            get
            {
                if (selectionGeometry == null)
                {
                    GenerateSelectionGeometry();
                }

                return selectionGeometry;
            }
            set { selectionGeometry = value; }
        }

		public LineBasedDataModel(Line line)
		{
			this.Line = line;
		}

		public void GenerateSelectionGeometry()
		{
			this.selectionGeometry = new RenderableSolid(this.Line.CreateCylinderFromLine(8)) { Color = RenderableColors.Selectable.ToMediaColor() };
		}

        /// <summary>
        /// Update the current Selection Geometry when the selection state changes
        /// </summary>
        /// <param name="uiState"></param>
        private void UpdateUiStateColor(DataModelUiState uiState)
        {
            // Reading UiStateGeometry here first builds the cylinder if none exists. When the
            // solid has no faces, the cached geometry is kept, but the setter still stores the new
            // state.
            if (UiStateGeometry.Solid.Faces == null || !UiStateGeometry.Solid.Faces.Any())
                return;

            switch (uiState)
            {
                //dom and action is unchanged, just update the scale and color of the control geometry
                case DataModelUiState.none:
                    selectionGeometry = new RenderableSolid(Line.CreateCylinderFromLine(8)) { Color = RenderableColors.Selectable.ToMediaColor() };
                    break;
                case DataModelUiState.highlighted:
                    selectionGeometry = new RenderableSolid(Line.CreateCylinderFromLine(8)) { Color = RenderableColors.OnHover.ToMediaColor() };
                    break;
                // Selected uses size 10 instead of 8, so a selected line draws thicker than a
                // hovered or idle one.
                case DataModelUiState.selected:
                    selectionGeometry = new RenderableSolid(Line.CreateCylinderFromLine(10)) { Color = RenderableColors.Selected.ToMediaColor() };
                    break;
            }
        }
        /// <summary>
        /// Sums the X, Y and Z of both endpoints, scales each sum by 10000 and rounds it to int.
        /// Coordinates that differ by less than about 0.0001 therefore collapse together, and a
        /// reversed line gets the same id. For start (1,2,0) and end (3,4,0.5) this gives X=40000,
        /// Y=60000 and Z=5000, and the key is ((391+40000)*47+60000)*59+5000 = 115549243.
        /// Convert.ToInt32 throws OverflowException when a scaled sum leaves the int range.
        /// </summary>
        public int GenerateGeometryLocationId()
        {
            var vectors = new List<Vector3>() { Line.Start, Line.End };

            var convertedXval = Convert.ToInt32(vectors.Sum(x => x.X) * 10000);
            var convertedYval = Convert.ToInt32(vectors.Sum(x => x.Y) * 10000);
            var convertedZval = Convert.ToInt32(vectors.Sum(x => x.Z) * 10000);

            // Unchecked lets the multiply-add wrap around instead of throwing on large values.
            unchecked
            {
                return ((17 * 23 + convertedXval.GetHashCode()) * 47 + convertedYval.GetHashCode()) * 59 + convertedZval.GetHashCode();
            }
        }

    }
}
