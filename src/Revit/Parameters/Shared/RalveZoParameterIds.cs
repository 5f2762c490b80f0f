/*
 * Shared parameter GUIDs kept as strings in static fields. The guid-string methods of
 * SharedParameterDb take strings in this form.
 */
using Autodesk.Revit.DB;
using RalveZo.Common.Utils;
using RalveZo.Revit.Extensions;
using RalveZo.Revit.UI;
using ThirdParty.Revit;

namespace RalveZo.Revit.Parameters.Shared
{
    public static class RalveZoParameterIds
    {
        /// <summary>
        /// Each value is in lowercase hyphenated form, the same form Guid.ToString gives, which
        /// string comparisons against definition GUIDs depend on.
        /// </summary>
        public static string JsonSettingStringGuid = "0a43d343-2371-45a3-be97-fdf3f3a21cd9";
        public static string ProcessedGuid = "840f6065-91ed-42a2-a58d-aa4d030a549d";
        public static string AssociatedElementIdGuid = "88130872-48f9-4a0d-a24e-c66262ef6dba";
        public static string AssociatedViewIdsGuid = "8a14bd2a-3e62-4856-a75f-98bd47c35475";
        public static string JsonTaskStringGuid = "bc0066b1-110f-4548-a81c-a49a63004399";
    }
}
