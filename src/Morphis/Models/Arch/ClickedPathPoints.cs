/*
 * Holds the points a user clicked to define a path, together with its path type and usage. It can
 * also hold the id of the Revit model or detail line the points were taken from. When that id is
 * set, UpdatePointsToMatchRevitLine re-reads the line from the active document and overwrites the
 * points with the line's current endpoints.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using RalveZo.Morphis.Models.Common;
using RalveZo.Morphis.Revit;
using Elements.Geometry;
using ThirdParty.Revit;

namespace RalveZo.Morphis.Models.Arch
{
    public class ClickedPathPoints
    {
        #region Fields and Properties
        public List<Vector3> ClickedPoints { get; set; } = new List<Vector3>();
        public PathType PathType { get; set; }
        public PathUsage Usage { get; set; }

        public bool ClickedPointsAreFromRevitLine => PickedLineElementId != null;

        public ElementId PickedLineElementId { get; private set; }
        #endregion

        #region Constructors
        public ClickedPathPoints(List<Vector3> clickedPoints, PathType pathType, PathUsage usage, ElementId pickedLineElementId = null)
        {
            this.ClickedPoints = clickedPoints;
            this.PathType = pathType;
            this.Usage = usage;
            this.PickedLineElementId = pickedLineElementId;
        }
        #endregion

        #region Public Instance Methods
        /// <summary>
        /// Returns false and leaves ClickedPoints untouched when the element is gone or is neither
        /// a ModelLine nor a DetailLine. Otherwise the list is cleared and refilled in place, so
        /// any holder of the same list sees the two new endpoints, copied in the document's
        /// internal units.
        /// </summary>
        public bool UpdatePointsToMatchRevitLine()
        {
            var elem = RevitState.UiApplication.ActiveUIDocument.Document.GetElement(PickedLineElementId);

            if (elem == null) return false;

            Autodesk.Revit.DB.Curve curve = null;

            if (elem is ModelLine ml)
                curve = ml.GetCurve();
            else if (elem is DetailLine dl)
                curve = dl.GetCurve();

            if (curve == null) return false;

            var pt0 = curve.GetEndPoint(0);
            var pt1 = curve.GetEndPoint(1);

            ClickedPoints.Clear();
            ClickedPoints.AddRange(new List<Vector3>
            {
                new Vector3(pt0.X, pt0.Y, pt0.Z), new Vector3(pt1.X, pt1.Y, pt1.Z)
            });

            return true;
        }
        #endregion
    }
}
