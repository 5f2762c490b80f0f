using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace RalveZo.Revit.Views
{
    /// <summary>
    /// Crop helpers; each joins an open transaction or else runs in one of its own.
    /// </summary>
    public static class ViewCropUtil
    {
        /// <summary>
        /// Crops the view to the closed loop's shape.
        /// </summary>
        public static void CropViewToCurveLoop(View view, CurveLoop loop)
        {
            Modify(view.Document, "Crop View", () =>
            {
                view.CropBoxActive = true;
                view.GetCropRegionShapeManager().SetCropShape(loop);
            });
        }

        /// <summary>
        /// Links the view to the scope box, so its crop follows the box.
        /// </summary>
        public static void SetViewScopeBox(View view, ElementId scopeBoxId)
        {
            Modify(view.Document, "Set Scope Box", () =>
                view.get_Parameter(BuiltInParameter.VIEWER_VOLUME_OF_INTEREST_CROP).Set(scopeBoxId));
        }

        /// <summary>
        /// Crops the elevation from the room's base to its top (base plus unbounded height).
        /// </summary>
        public static ViewSection AdjustElevationCropBoundaryToRoomHeight(ViewSection section, Room room)
        {
            var bottom = RoomBase(room);
            return CropToHeights(section, bottom, bottom + room.UnboundedHeight);
        }

        /// <summary>
        /// Crops the elevation from the room's base to the underside of the lowest floor or roof
        /// above that covers the room's centre in plan; the room's height when there is none.
        /// </summary>
        public static ViewSection AdjustElevationCropBoundaryToFloorRoofAbove(ViewSection section, Room room)
        {
            var doc = room.Document;
            var bottom = RoomBase(room);
            var roomBox = room.get_BoundingBox(null);
            var center = (roomBox.Min + roomBox.Max) * 0.5;

            var undersides = new FilteredElementCollector(doc)
                .WherePasses(new LogicalOrFilter(new ElementClassFilter(typeof(Floor)), new ElementClassFilter(typeof(RoofBase))))
                .Select(e => e.get_BoundingBox(null))
                .Where(b => b != null && b.Min.Z > bottom &&
                            b.Min.X <= center.X && center.X <= b.Max.X && b.Min.Y <= center.Y && center.Y <= b.Max.Y)
                .Select(b => b.Min.Z)
                .ToList();

            var top = undersides.Any() ? undersides.Min() : bottom + room.UnboundedHeight;
            return CropToHeights(section, bottom, top);
        }

        /// <summary>
        /// Crops the elevation from the room's base to the top of the highest wall bounding the
        /// room; the room's height when no wall bounds it.
        /// </summary>
        public static ViewSection AdjustElevationCropBoundaryToTopOfWall(ViewSection section, Room room)
        {
            var doc = room.Document;
            var bottom = RoomBase(room);

            var wallTops = room.GetBoundarySegments(new SpatialElementBoundaryOptions())
                .SelectMany(loop => loop)
                .Select(s => doc.GetElement(s.ElementId) as Wall)
                .Where(w => w != null)
                .Select(w => w.get_BoundingBox(null).Max.Z)
                .ToList();

            var top = wallTops.Any() ? wallTops.Max() : bottom + room.UnboundedHeight;
            return CropToHeights(section, bottom, top);
        }

        private static double RoomBase(Room room)
        {
            return room.Level.Elevation + room.BaseOffset;
        }

        /// <summary>
        /// Sets the bottom and top of the elevation's crop box to the two model heights; an
        /// elevation's up direction is the model's Z, the crop box's Y.
        /// </summary>
        private static ViewSection CropToHeights(ViewSection section, double bottomZ, double topZ)
        {
            Modify(section.Document, "Crop Elevation", () =>
            {
                var box = section.CropBox;
                var toView = box.Transform.Inverse;
                var origin = box.Transform.Origin;
                var bottom = toView.OfPoint(new XYZ(origin.X, origin.Y, bottomZ)).Y;
                var top = toView.OfPoint(new XYZ(origin.X, origin.Y, topZ)).Y;

                box.Min = new XYZ(box.Min.X, bottom, box.Min.Z);
                box.Max = new XYZ(box.Max.X, top, box.Max.Z);
                section.CropBoxActive = true;
                section.CropBox = box;
            });
            return section;
        }

        private static void Modify(Document doc, string name, Action change)
        {
            using (var t = new Transaction(doc))
            {
                if (!doc.IsModifiable) t.Start(name);
                change();
                if (t.HasStarted()) t.Commit();
            }
        }
    }
}
