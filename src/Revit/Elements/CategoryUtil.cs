/*
 * Turns an integer built-in category value into the document's Category by parsing it into the
 * BuiltInCategory enum.
 */
using Autodesk.Revit.DB;
using System;

namespace RalveZo.Revit.Elements
{
    public static class CategoryUtil
    {
        public static Category GetCategoryFromBuiltInCategoryEnum(Document doc, int bicEnum)
        {
            BuiltInCategory bic;
            Enum.TryParse(bicEnum.ToString(), out bic);
            return Category.GetCategory(doc, bic);
        }
    }
}
