/*
 * Wraps a plain int as a Revit ElementId or as the EvolveElementId struct, so integer ids convert
 * fluently.
 */
using Autodesk.Revit.DB;
using RalveZo.Common.Structs;

namespace RalveZo.Revit.Extensions
{
    public static class SystemExtensions
    {
        public static ElementId ToElementId(this int id)
        {
            return new ElementId(id);
        }

        public static EvolveElementId ToEvolveElementId(this int id)
        {
            return new EvolveElementId(id);
        }
    }
}
