using System.Drawing;
using Autodesk.Revit.DB;
using SColor = System.Windows.Media.Color;
using Color = Autodesk.Revit.DB.Color;
using ColorWT = Autodesk.Revit.DB.ColorWithTransparency;
using SBrush = System.Windows.Media.SolidColorBrush;
using SDColor = System.Drawing.Color;

namespace RalveZo.Revit.Extensions
{
    public static class ColorExtensions
    {
        public static SBrush ToSolidColorBrush(this SColor color)
        {
            return new SBrush(SColor.FromArgb(color.A, color.R, color.G, color.B));
        }

        public static ColorWT ToColorWithTransparency(this SColor color)
        {
            // Alpha is passed as Revit transparency. The scales run in opposite directions: media
            // alpha 255 is opaque, while Revit transparency 255 is fully clear.
            return new ColorWT(color.R, color.G, color.B, color.A);
        }

        public static Color ToRevitColor(this SColor color)
        {
            return new Color(color.R, color.G, color.B);
        }

        public static SColor ToMediaColor(this ColorWT color)
        {
            // Transparency is copied straight into alpha without inverting it, so both conversions
            // keep the raw byte.
            return SColor.FromArgb((byte)color.GetTransparency(), (byte)color.GetRed(), (byte)color.GetGreen(), (byte)color.GetBlue());
        }

        public static SDColor ToSystemColor(this ColorWT color)
        {
            return SDColor.FromArgb((byte)color.GetTransparency(), (byte)color.GetRed(), (byte)color.GetGreen(), (byte)color.GetBlue());
        }
    }
}
