using System.Globalization;

namespace RalveZo.Common.Utils
{
    public static class StringUtil
    {
        /// <summary>
        /// Increments a trailing "_number", or appends "_1" when there is none: V1 gives V1_1, V1_1 gives V1_2.
        /// </summary>
        public static string IncrementAlphanumString(string value)
        {
            var i = value.LastIndexOf('_');
            if (i >= 0 && int.TryParse(value.Substring(i + 1), NumberStyles.None, CultureInfo.InvariantCulture, out var n))
                return value.Substring(0, i + 1) + (n + 1).ToString(CultureInfo.InvariantCulture);
            return value + "_1";
        }
    }
}
