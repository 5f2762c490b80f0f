/*
 * Reads, formats and copies Revit parameters, and extracts the embedded shared parameter file to a
 * temporary path. Category lookups take the first element the collector finds, either a type or an
 * instance, and read that one element's parameters. The string formatter and the
 * element-to-element copy work on parameters from any source. The two download methods differ only
 * in the ignored argument.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using RalveZo.Common.Utils;
using Autodesk.Revit.DB.Architecture;
using RalveZo.Revit.Extensions;

namespace RalveZo.Revit.Parameters
{
    public static class ParameterUtil
    {
        /// <summary>
        /// Name of the embedded resource that both download methods extract.
        /// </summary>
        private static string _resourceName = "RalveZo_StandardAppParameters.txt";

        /// <summary>
        /// Both lists come from a single element each, the first type and the first instance of the
        /// category, so they hold that element's parameters and not a merge over the category.
        /// </summary>
        public static (IList<Parameter> typeParameters, IList<Parameter> instanceParameters) GetAllUniqueParametersForCategory(Document doc,
            BuiltInCategory categoryId)
        {
            // ToList runs the lazy iterators now, so both collectors are queried before the tuple
            // is returned.
            var typeParam = GetTypeParametersForCategory(doc, categoryId).ToList();
            var instanceParam = GetInstanceParametersForCategory(doc, categoryId).ToList();
            return (typeParam, instanceParam);
        }

        public static IEnumerable<Parameter> GetTypeParametersForCategory(Document doc, BuiltInCategory categoryId)
        {
            // Only the first element type of the category is read, and its parameters represent
            // the category. An empty category yields an empty sequence.
            var ele = doc.NewCollector().OfCategory(categoryId).WhereElementIsElementType().FirstElement();
            if (ele is not null)
            {
                var eleParameters = ele.Parameters.Cast<Parameter>().ToList();
                foreach (var p in eleParameters) yield return p;
            }
        }

        public static IEnumerable<Parameter> GetInstanceParametersForCategory(Document doc, BuiltInCategory categoryId)
        {
            // The first non-type element of the category is the one read here, so instance
            // parameters that vary between families may be missed.
            var ele = doc.NewCollector().OfCategory(categoryId).WhereElementIsNotElementType().FirstElement();
            if (ele is not null)
            {
                var eleParameters = ele.Parameters.Cast<Parameter>().ToList();
                foreach (var p in eleParameters) yield return p;
            }
        }

        /// <summary>
        /// Gives "null" for a null parameter and "none" for StorageType.None. Any other storage
        /// type is formatted by its own branch.
        /// </summary>
        public static string ParameterToString(this Parameter p)
        {
            var value = "null";
            if (p is not null)
                switch (p.StorageType)
                {
                    case StorageType.Double:
                        // AsDouble is in Revit internal units, so 3.14159265 becomes "3.1416" and
                        // 2.0 becomes "2".
                        value = p.AsDouble().ToString("0.####"); //round to 4 decimal places
                        break;
                    case StorageType.Integer:
                        value = p.AsInteger().ToString();
                        break;
                    case StorageType.String:
                        // AsString can return null for an empty string parameter, so the result
                        // can be null here.
                        value = p.AsString();
                        break;
                    case StorageType.ElementId:
                        // ElementId parameters give their display string, such as the referenced
                        // element's name, and not the numeric id.
                        value = p.AsValueString();
                        break;
                    case StorageType.None: value = "none"; break;
                }

            return value;
        }

        /// <summary>
        /// Match Parameter Values from Source to To Element
        /// </summary>
        /// <param name="fromParamsElement"></param>
        /// <param name="toParamsElement"></param>
        /// <returns></returns>
        public static bool MatchParametersOfElements(Element fromParamsElement, Element toParamsElement)
        {
            // Each source parameter is matched against the target's parameters by Id, an n-by-m
            // scan. Setting values needs an open transaction in the target's document.
            foreach (Parameter fromParam in fromParamsElement.GetOrderedParameters())
                foreach (Parameter toParam in toParamsElement.GetOrderedParameters())
                {
                    // Parameters that share an Id are the same definition, so only those pairs are
                    // copied.
                    if (fromParam.Id != toParam.Id) continue;

                    toParam.Set(fromParam);
                    // Stops after the first match, so each source parameter is written to at most
                    // one target parameter.
                    break; //break to next param from
                }

            return true;
        }

        /// <summary>
        /// The int overloads cast to BuiltInCategory or wrap the int in an ElementId. All three
        /// forward to the ElementId overload.
        /// </summary>
        public static Parameter GetParameterByCategoryAndId(Document doc, int categoryId, int parameterId) =>
            GetParameterByCategoryAndId(doc, (BuiltInCategory)categoryId, new ElementId(parameterId));

        public static Parameter GetParameterByCategoryAndId(Document doc, int categoryId, ElementId parameterId) =>
            GetParameterByCategoryAndId(doc, (BuiltInCategory)categoryId, parameterId);

        public static Parameter GetParameterByCategoryAndId(Document doc, BuiltInCategory categoryId, int parameterId) =>
            GetParameterByCategoryAndId(doc, categoryId, new ElementId(parameterId));

        public static Parameter GetParameterByCategoryAndId(Document doc, BuiltInCategory categoryId,
            ElementId parameterId)
        {
            // Instances are searched first and types only as a fallback. If the category has no
            // instance element, null is returned without looking at types.
            var ele = doc.NewCollector().OfCategory(categoryId).WhereElementIsNotElementType().FirstElement();
            if (ele is not null)
            {
                var p = ele.GetParameterById(parameterId);
                if (p is null)
                {
                    ele = doc.NewCollector().OfCategory(categoryId).WhereElementIsElementType().FirstElement();
                    // A category with no element type, such as rooms, gives null.
                    p = ele?.GetParameterById(parameterId);
                }

                return p;
            }

            return null;
        }

        [System.Obsolete(
            "Use method DownloadRalveZoStandardAppSharedParameterFile() with no input.")]
        public static string DownloadRalveZoStandardAppSharedParameterFile(string pathToStreamTo)
        {
            var path = AssemblyUtil.DownloadTemporaryResourceFromDLL(Assembly.GetExecutingAssembly(), _resourceName);

            return path;
        }

        /// <summary>
        /// Extracts the embedded shared parameter file from this assembly to a temporary location
        /// and returns that path.
        /// </summary>
        public static string DownloadRalveZoStandardAppSharedParameterFile()
        {
            var path = AssemblyUtil.DownloadTemporaryResourceFromDLL(Assembly.GetExecutingAssembly(), _resourceName);

            return path;
        }
    }
}
