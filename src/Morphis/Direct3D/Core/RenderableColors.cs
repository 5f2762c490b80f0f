using Autodesk.Revit.DB;

namespace RalveZo.Morphis.Direct3D.Core
{
    /// <summary>
    /// Provides a static lexicon of display colors.
    /// </summary>
    public static class RenderableColors
    {
        /// <summary>
        /// Backdrop, grid lines
        /// </summary>
        public static ColorWithTransparency Black = new ColorWithTransparency(0u, 0u, 0u, 0u);

        /// <summary>
        /// Selectable geometry
        /// </summary>
        public static ColorWithTransparency Selectable = new ColorWithTransparency(200u, 200u, 200u, 128u);

        /// <summary>
        /// The color for hovered geometry.
        /// </summary>
        public static ColorWithTransparency OnHover = new ColorWithTransparency(200u, 229u, 232u, 102u);
        /// <summary>
        /// The color for selected geometry.
        /// </summary>
        public static ColorWithTransparency Selected = new ColorWithTransparency(91u, 197u, 207u, 26u);

    }
}
