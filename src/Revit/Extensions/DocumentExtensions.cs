/*
 * Shortcuts on Document for building FilteredElementCollectors over the whole document, one view,
 * or a set of elements, plus element lookup by integer id.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace RalveZo.Revit.Extensions
{
    public static class DocumentExtensions
    {
        public static FilteredElementCollector NewCollector(this Document doc) => new(doc);

        public static FilteredElementCollector NewCollector(this Document doc, ElementId viewId) =>
            new(doc, viewId);

        /// <summary>
        /// The unique id must resolve to a view element in doc, because its Id is read straight
        /// from the lookup result.
        /// </summary>
        public static FilteredElementCollector NewCollector(this Document doc, string viewUniqueId) =>
            new(doc, doc.GetElement(viewUniqueId).Id);

        public static FilteredElementCollector NewCollector(this Document doc, ICollection<ElementId> elementIds) =>
            new(doc, elementIds);

        public static FilteredElementCollector NewCollector(this Document doc, ICollection<string> elementUniqueIds)
        {
            // Every unique id is resolved to its ElementId before the collector is built, so each
            // one must name an element in doc.
            IList<ElementId> parsedIds = elementUniqueIds.Select(i=>doc.GetElement(i).Id).ToList();

            return new FilteredElementCollector(doc, parsedIds);
        }

        /// <summary>
        /// Wraps the integer in an ElementId, so GetElement(doc, 12345) looks up the element whose
        /// id is 12345.
        /// </summary>
        public static Element GetElement(this Document doc, int elementId)
        {
            var id = new ElementId(elementId);
            return doc.GetElement(id);
        }
    }
}
