/*
 * Read-only name and id pair for an element.
 */
namespace RalveZo.Morphis.UI.ViewModels
{
    public class ElementViewModel : BaseViewModel
    {
        public ElementViewModel(string elementName, int elementId)
        {
            ElementName = elementName;
            ElementId = elementId;
        }

        public string ElementName { get; }
        public int ElementId { get; }

        /// <summary>
        /// Returning the name lets controls that call ToString show the element without a template.
        /// </summary>
        public override string ToString()
        {
            return ElementName;
        }

        /// <summary>
        /// The element id itself serves as the hash.
        /// </summary>
        public override int GetHashCode()
        {
            return ElementId;
        }
    }
}
