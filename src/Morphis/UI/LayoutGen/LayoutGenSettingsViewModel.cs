/*
 * Holds the module type view models passed in at construction and exposes that same list for
 * binding.
 */
using System.Collections.Generic;

namespace RalveZo.Morphis.UI.LayoutGen
{
    public class LayoutGenSettingsViewModel
    {
        public List<ModuleTypeViewModel> ModuleTypes { get; }

        public LayoutGenSettingsViewModel(List<ModuleTypeViewModel> moduleTypes)
        {
            ModuleTypes = moduleTypes;
        }
    }
}
