/*
 * Wraps an element type for display, adding a preview image and a family name that the constructor
 * looks up once by element id.
 */
using System.Windows.Media;
using RalveZo.Morphis.UI.ViewModels;
using RalveZo.Morphis.Utilities;

namespace RalveZo.Morphis.UI.LayoutGen
{
    public class ElementTypeViewModel : ElementViewModel
    {
        private ImageSource _previewFamilyImage;
        public ImageSource PreviewFamilyImage
        {
            get { return _previewFamilyImage; }
            set
            {
                // Returning early on an equal value means bindings are notified only when the
                // image actually changes.
                if (Equals(_previewFamilyImage, value)) return;
                _previewFamilyImage = value;
                OnPropertyChanged(nameof(PreviewFamilyImage));
            }
        }

        private string _familyName;
        public string FamilyName
        {
            get { return _familyName; }
            set
            {
                if (string.Equals(_familyName, value)) return;
                _familyName = value;
                OnPropertyChanged(nameof(FamilyName));
            }
        }

        /// <summary>
        /// The base constructor runs first, so ElementName and ElementId are set before these
        /// lookups. Assigning through the properties raises change notification for both values.
        /// </summary>
        public ElementTypeViewModel(string elementName, int elementId) : base(elementName, elementId)
        {
            PreviewFamilyImage = RevitSelectionUtilities.GetImageSourceFromElementType(elementId);
            FamilyName = RevitSelectionUtilities.GetFamilyName(elementId);
        }
    }
}
