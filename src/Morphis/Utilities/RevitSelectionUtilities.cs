using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using RalveZo.Morphis.Models.Arch;
using RalveZo.Morphis.Revit;
using RalveZo.Morphis.UI.ViewModels;

namespace RalveZo.Morphis.Utilities
{
    /// <summary>
    /// Picks the element a layout is made for and lists the Revit types a module can be baked as.
    /// </summary>
    public static class RevitSelectionUtilities
    {
        /// <summary>
        /// Lets the user pick a room or a filled region and makes its space surface; null when the
        /// pick is cancelled or the element has no level.
        /// </summary>
        public static SpaceSurface GetSpaceSurfaceFromRoomOrFilledRegion(UIDocument uiDocument)
        {
            Reference reference;
            try
            {
                reference = uiDocument.Selection.PickObject(ObjectType.Element, new RoomOrFilledRegionFilter(),
                    "Pick a room or a filled region");
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return null;
            }

            var doc = uiDocument.Document;
            var element = doc.GetElement(reference.ElementId);
            var levelId = element is Room room
                ? room.LevelId
                : (doc.GetElement(element.OwnerViewId) as ViewPlan)?.GenLevel?.Id;

            if (levelId == null || levelId == ElementId.InvalidElementId) return null;

            return new SpaceSurface(element.Name, element.Id.IntegerValue, levelId.IntegerValue);
        }

        /// <summary>
        /// The type's preview image, or null when the element is not a type or has no preview.
        /// </summary>
        public static ImageSource GetImageSourceFromElementType(int elementId)
        {
            var elementType = GetElementType(elementId);
            using (var bitmap = elementType?.GetPreviewImage(new System.Drawing.Size(64, 64)))
            {
                if (bitmap == null) return null;

                using (var stream = new MemoryStream())
                {
                    bitmap.Save(stream, ImageFormat.Png);
                    stream.Position = 0;
                    var image = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    image.Freeze();
                    return image;
                }
            }
        }

        public static string GetFamilyName(int elementId)
        {
            return GetElementType(elementId)?.FamilyName ?? string.Empty;
        }

        public static List<ElementViewModel> GetAvailableWallTypes(Document doc)
        {
            return new FilteredElementCollector(doc)
                .OfClass(typeof(WallType))
                .Select(w => new ElementViewModel(w.Name, w.Id.IntegerValue))
                .ToList();
        }

        /// <summary>
        /// The family and group types of the category.
        /// </summary>
        public static List<ElementViewModel> GetAvailableFamilyTypesFromCategory(Document doc, BuiltInCategory category)
        {
            return new FilteredElementCollector(doc)
                .OfCategory(category)
                .WhereElementIsElementType()
                .Where(e => e is FamilySymbol || e is GroupType)
                .Select(e => new ElementViewModel(e.Name, e.Id.IntegerValue))
                .ToList();
        }

        private static ElementType GetElementType(int elementId)
        {
            return RevitState.UiApplication.ActiveUIDocument.Document.GetElement(new ElementId(elementId)) as ElementType;
        }

        private class RoomOrFilledRegionFilter : ISelectionFilter
        {
            public bool AllowElement(Element element)
            {
                return element is Room || element is FilledRegion;
            }

            public bool AllowReference(Reference reference, XYZ position)
            {
                return false;
            }
        }
    }
}
