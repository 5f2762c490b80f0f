/*
 * Holds the module types and path types used for layout generation, serialized with
 * Newtonsoft.Json. CreateDefaultSettings builds four starter module types and derives three
 * default path types from them. The UI later replaces either list wholesale from its view-model
 * collections.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using RalveZo.Morphis.Models.Arch;
using RalveZo.Morphis.UI.LayoutGen;

namespace RalveZo.Morphis.Models.Settings
{
    [JsonObject]
    public class LayoutGenSettings
    {
        #region Props
        public List<ModuleType> ModuleTypes { get; set; }
        public List<PathType> PathTypes { get; set; }

        public PathType DefaultPerimeterPathType { get; private set; }
        public PathType DefaultInnerArrayPathType { get; private set; }
        public PathType DefaultUserDrawnPathType { get; private set; }

        #endregion

        #region CTors
        /// <summary>
        /// Parameterless constructor for Json.NET to use during deserialization. It leaves every
        /// list and default path type null.
        /// </summary>
        [JsonConstructor]
        private LayoutGenSettings()
        {

        }

        private LayoutGenSettings(List<ModuleType> moduleTypes)
        {
            this.ModuleTypes = moduleTypes;
        }
        #endregion

        #region Public Instance methods
        /// <summary>
        /// Builds Module1 to Module4 with target lengths 10, 14, 20 and 25 and a shared alpha of
        /// 153, so each color is partly transparent. The default path types go only into the three
        /// Default properties. PathTypes stays null until UpdateSettingsFromViewModels assigns it.
        /// </summary>
        internal static LayoutGenSettings CreateDefaultSettings()
        {
            var startModuleTypes = new List<ModuleType>
            {
                new ModuleType("Module1", 10, Color.FromArgb(153, 92, 198, 207)) { RevitFamilyType = 450495 },
                new ModuleType("Module2", 14, Color.FromArgb(153, 194, 123, 86)) { RevitFamilyType = 391661 },
                new ModuleType("Module3", 20, Color.FromArgb(153, 165, 181, 140)) { RevitFamilyType = 501026 },
                new ModuleType("Module4", 25, Color.FromArgb(153, 185, 185, 185)) { RevitFamilyType = 385164 },
            };

            var layoutSettings = new LayoutGenSettings(startModuleTypes);

            layoutSettings.EstablishDefaultPathTypes(startModuleTypes);

            return layoutSettings;
        }

        private void EstablishDefaultPathTypes(List<ModuleType> moduleTypes)
        {
            // The inner-array and perimeter types read the module list, so it must already be
            // filled. The user-drawn type has no module layer.
            CreateDefaultInnerArrayPathType(moduleTypes);
            CreateDefaultPerimeterPathType(moduleTypes);
            CreateDefaultUserDrawnPathType();
        }

        public void CreateDefaultInnerArrayPathType(List<ModuleType> moduleTypes)
        {
            var innerArrayPath = new PathType("Inner Array");

            // Takes only the last module type, which in the defaults is Module4 with target length
            // 25. An empty moduleTypes makes Last throw.
            var moduleLayer = new PathLayerType("Module Layer", innerArrayPath, 15)
            {
                ModuleTypes = new List<ModuleType> { moduleTypes.Last() }
            };

            var circLayer 
                = new PathLayerType("Circulation Layer", innerArrayPath, 5) { };

            // Layers keep the order they are added in: module layer first, then circulation.
            innerArrayPath.Layers.Add(moduleLayer);
            innerArrayPath.Layers.Add(circLayer);

            DefaultInnerArrayPathType = innerArrayPath;
        }

        public void CreateDefaultPerimeterPathType(List<ModuleType> moduleTypes)
        {
            var perimeterPathType = new PathType("Perimeter Path");

            // The layer shares the very list passed in, which in the defaults is also the
            // settings' ModuleTypes. Adding to that list later changes this layer too. Replacing
            // ModuleTypes on the settings leaves the layer with the old list.
            var moduleLayer
                = new PathLayerType("Module Layer", perimeterPathType, 12) { ModuleTypes = moduleTypes };

            var circLayer 
                = new PathLayerType("Circulation Layer", perimeterPathType, 5);


            perimeterPathType.Layers.Add(moduleLayer);
            perimeterPathType.Layers.Add(circLayer);

            DefaultPerimeterPathType = perimeterPathType;
        }


        public void CreateDefaultUserDrawnPathType()
        {
            var userPath = new PathType("User Path");

            var circLayer
                = new PathLayerType("Circulation Layer", userPath, 5) { };

            userPath.Layers.Add(circLayer);

            DefaultUserDrawnPathType = userPath;
        }

        /// <summary>
        /// Picks a branch from the runtime type of the argument; any other object, or null, changes
        /// nothing. The matched list is replaced by a new one built from the view models, so
        /// earlier references keep the old contents.
        /// </summary>
        internal void UpdateSettingsFromViewModels(object changedSettingsCollection)
        {
            //updating module settings models from moduleTypeViewModels collection
            if (changedSettingsCollection is ObservableCollection<ModuleTypeViewModel>)
            {
                var moduleTypeViewModels = changedSettingsCollection as ObservableCollection<ModuleTypeViewModel>;
                this.ModuleTypes = moduleTypeViewModels.Select(mvm => mvm.GetModuleType()).ToList();
            }

            else if (changedSettingsCollection is ObservableCollection<PathTypeViewModel>)
            {
                var pathTypeViewModels = changedSettingsCollection as ObservableCollection<PathTypeViewModel>;
                this.PathTypes = pathTypeViewModels.Select(ptvm => ptvm.PathType).ToList();
            }
        }

        #endregion
    }
}
