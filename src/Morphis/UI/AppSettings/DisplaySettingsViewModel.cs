/*
 * Holds display toggles for rendering solids, lines and region path lines, and for linking
 * layouts.
 */
using RalveZo.Morphis.UI.ViewModels;

namespace RalveZo.Morphis.UI.AppSettings
{
    public class DisplaySettingsViewModel : BaseViewModel
    {
        public static bool _renderSolids = true;
        public static bool _renderLines = true;
        public static bool _renderRegionPathLines = false;
        public static bool _linkLayouts = false;

        /// <summary>
        /// These properties read and write static fields, so every instance shares one set of
        /// values, and setting one raises no change notification.
        /// </summary>
        public bool RenderSolids { get => _renderSolids; set => _renderSolids = value; }
        public bool RenderLines { get => _renderLines; set => _renderLines = value; }
        public bool RenderRegionPathLines { get => _renderRegionPathLines; set => _renderRegionPathLines = value; }
        public bool LinkLayouts { get => _linkLayouts; set => _linkLayouts = value; }
    }
}
