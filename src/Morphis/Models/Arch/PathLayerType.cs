/*
 * Defines one layer of a path type: its name, width, flexibility and the module types it may hold,
 * with a link back to its owning PathType.
 */
using Autodesk.Revit.DB;
using RalveZo.Morphis.Revit;
using RalveZo.Morphis.UI.LayoutGen;
using RalveZo.Morphis.UI.ViewModels;
using System;
using System.Collections.Generic;

namespace RalveZo.Morphis.Models.Arch
{
    public class PathLayerType
    {
        #region public static consts, fields, and properties
        public const double DefaultWidth = 10;

        public static readonly double MinimumLayerWidth = (1d / 12);

        #endregion

        #region Instance Properties
        
        public PathType ParentPathType { get; set; }
        public string Name { get; set; }

        private double width = DefaultWidth;
        /// <summary>
        /// Every assignment, even of the same value, calls LayoutGdControlViewModel.RunUpdate. The
        /// constructor writes the field directly, so creating a layer triggers no update.
        /// </summary>
        public double Width
        {
            get { return width; }
            set
            {
                width = value;
                LayoutGdControlViewModel.RunUpdate();
            }
        }

        public bool isFlexible = true;
        public bool IsFlexible
        {
            get { return isFlexible; }
            set
            {
                isFlexible = value;
                LayoutGdControlViewModel.RunUpdate();
            }
        }

        /// <summary>
        /// error: true turns any compiled use of this property into a build error. ModuleTypes
        /// takes its place.
        /// </summary>
        [Obsolete("deprecate to use list", error: true)]
        public ModuleType ModuleType { get; set; }
        public List<ModuleType> ModuleTypes { get; set; } = new List<ModuleType>();
        #endregion

        #region ctors
        public PathLayerType(string name, PathType parentPathType, double _width = DefaultWidth)
        {
            this.Name = name;
            this.ParentPathType = parentPathType;
            this.width = _width;
        }
    }
    #endregion
}
