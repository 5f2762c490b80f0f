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
            // The scales run in opposite directions: media alpha 255 is opaque, while Revit
            // transparency 255 is fully clear, so transparency is 255 minus alpha.
            return new ColorWT(color.R, color.G, color.B, (uint)(255 - color.A));
        }

        public static Color ToRevitColor(this SColor color)
        {
            return new Color(color.R, color.G, color.B);
        }

        public static SColor ToMediaColor(this ColorWT color)
        {
            // Alpha is 255 minus the transparency, the inverse of ToColorWithTransparency.
            return SColor.FromArgb((byte)(255 - color.GetTransparency()), (byte)color.GetRed(), (byte)color.GetGreen(), (byte)color.GetBlue());
        }

        public static SDColor ToSystemColor(this ColorWT color)
        {
            return SDColor.FromArgb((byte)(255 - color.GetTransparency()), (byte)color.GetRed(), (byte)color.GetGreen(), (byte)color.GetBlue());
        }
    }
}
