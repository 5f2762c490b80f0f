using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using RalveZo.Common.Utils;
using RalveZo.Revit.Geometry.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace RalveZo.Revit.Extensions
{
    public static class ViewExtensions
    {

        /// <summary>
        /// Imrpoved capability of renaming view to name, and if its a duplicate, increment folowing pattern Revit traditionally uses.
        /// EX.
        /// If V1 exists, then: V1_1,
        /// next V1: V1_2, etc...
        /// </summary>
        /// <param name="v"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool UpdateName(this View v, string name)
        {
            // This value is never changed, so the method always returns true or throws.
            bool succeeded = true;

            try
            {
                v.Name = name;
            }
            catch (ArgumentException)
            {
                // Increments past every name the document's views already use, so V1_1, V1_2 and
                // on until one is free.
                v.UpdateName(name, v.Document.NewCollector().OfClass<View>().Select(x => x.Name).ToList());
            }

            return succeeded;
        }

        /// <summary>
        /// Increments the name until it is not among the existing view names,
        /// then renames the view to it.
        /// </summary>
        /// <param name="v"></param>
        /// <param name="name"></param>
        /// <param name="existingViewNames"></param>
        /// <returns></returns>
        public static string UpdateName(this View v, string name, IList<string> existingViewNames)
        {
            var proceed = false;
            var newName = name;
            while (!proceed)
            {
                // The list is only read and never updated, so the caller must add the returned
                // name before renaming another view.
                if (existingViewNames.Contains(newName))
                {
                    newName = StringUtil.IncrementAlphanumString(newName);
                }
                else
                {
                    proceed = true;
                }
            }
            v.Name = newName;

            return newName;
        }

        /// <summary>
        /// Calculates sheet width WITHOUT TITLEBLOCK in plan
        /// </summary>
        /// <returns></returns>
        public static double CalculateSheetWidth(this View v)
        {
            double sheetWidth = v.CropBox.GetWidth();
            int scale = v.Scale;
            // Crop size is in model units, so dividing by the view scale gives the printed size,
            // for example a 100-foot crop at scale 100 gives 1 foot.
            return sheetWidth / scale;
        }

        /// <summary>
        /// Calculates sheet height WITHOUT TITLEBLOCK in plan
        /// </summary>
        /// <returns></returns>
        public static double CalculateSheetHeight(this View v)
        {
            double sheetHeight = v.CropBox.GetHeight();
            int scale = v.Scale;
            return sheetHeight / scale;
        }
    }
}
