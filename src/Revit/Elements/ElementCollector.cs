/*
 * Collects grids, levels, views and sheets by category, either limited to what one view shows or
 * across the whole document, and finds which given elements have no tag in a view. The untagged
 * search reads each element's dependent tags and compares their owner views.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace RalveZo.Revit.Elements
{
    public static class ElementCollector
    {
        /// <summary>
        /// Collects grids visible in view
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        public static IList<Grid> CollectGridsInView(View view)
        {
            // Passing the view id limits the collector to elements visible in that view, not every
            // grid in the model.
            FilteredElementCollector collector = new FilteredElementCollector(view.Document, view.Id);
            ElementCategoryFilter catFilter = new ElementCategoryFilter(BuiltInCategory.OST_Grids);
            return collector.WherePasses(catFilter).ToElements().Select(x => x as Grid).ToList();
        }

        /// <summary>
        /// Collects all level elements visible in view
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        public static IList<Level> CollectLevelsInView(View view)
        {
            FilteredElementCollector collector = new FilteredElementCollector(view.Document, view.Id);
            ElementCategoryFilter catFilter = new ElementCategoryFilter(BuiltInCategory.OST_Levels);
            return collector.WherePasses(catFilter).ToElements().Select(x => x as Level).ToList();
        }

        /// <summary>
        /// Collects all views in document
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static IList<View> CollectAllViewsInDocument(Document doc)
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            ElementCategoryFilter catFilter = new ElementCategoryFilter(BuiltInCategory.OST_Views);
            // Type elements are dropped so that only instances of the category reach the cast.
            return collector.WherePasses(catFilter).WhereElementIsNotElementType().ToElements().Select(x => x as View).ToList();
        }

        public static IList<ViewSheet> CollectAllSheetsInDocument(Document doc)
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            ElementCategoryFilter catFilter = new ElementCategoryFilter(BuiltInCategory.OST_Sheets);
            return collector.WherePasses(catFilter).WhereElementIsNotElementType().ToElements().Select(x => x as ViewSheet).ToList();
        }



        /// <summary>
        /// Returns the elements from elementsInView that have no tag of the matching class owned by
        /// the view; eCategory only chooses the tag class and does not filter the input list.
        /// </summary>
        public static List<Element> CollectElementsNotTaggedInView(View view, BuiltInCategory eCategory, List<Element> elementsInView)
        {
            List<Element> eleNotFound = new List<Element>();

            ElementId viewIdToCheck = view.Id;
            // Tags seen in a dependent view are owned by its primary view, so the check uses that
            // view's id.
            if (view.GetPrimaryViewId() != ElementId.InvalidElementId) { viewIdToCheck = view.GetPrimaryViewId(); }

            ElementClassFilter eFilter = new ElementClassFilter(typeof(IndependentTag));
            // Room tags are a different class from IndependentTag, so only OST_RoomTags switches
            // the filter, and every other category looks for IndependentTag.
            if (eCategory == BuiltInCategory.OST_RoomTags) { eFilter = new ElementClassFilter(typeof(SpatialElementTag)); }

            foreach (Element e in elementsInView)
            {
                IList<ElementId> tags = e.GetDependentElements(eFilter);
                List<ElementId> dependentViewIds = new List<ElementId>();
                foreach(ElementId id in tags)
                {
                    Element tag = view.Document.GetElement(id);
                    // Ids that no longer resolve to an element are skipped.
                    if (tag != null) dependentViewIds.Add(tag.OwnerViewId);
                }

                // Example: a door tagged only in plan A is reported when checking plan B, because
                // B's id is not among its tags' owner views.
                if (!dependentViewIds.Contains(viewIdToCheck))
                {
                    eleNotFound.Add(e);
                }

            }
            return eleNotFound;
        }
    }
}
