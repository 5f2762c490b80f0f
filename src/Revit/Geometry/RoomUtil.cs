using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace RalveZo.Revit.Geometry
{
    public static class RoomUtil
    {
        /// <summary>
        /// The room's outer boundary (its first boundary loop) with collinear pieces joined,
        /// moved outwards by the offset; null when the room has no boundary.
        /// </summary>
        public static CurveLoop GetRoomOuterBoundary(Room room, double offset)
        {
            var loops = room.GetBoundarySegments(new SpatialElementBoundaryOptions());
            if (loops == null || loops.Count == 0) return null;

            var outline = CurveUtil.JoinAdjacentLinesInCurves(loops[0].Select(s => s.GetCurve()).ToList());
            if (offset == 0) return outline;

            // A positive offset moves a counterclockwise loop outwards.
            var outwards = outline.IsCounterclockwise(XYZ.BasisZ) ? offset : -offset;
            return CurveLoop.CreateViaOffset(outline, outwards, XYZ.BasisZ);
        }
    }
}
