/*
 * Names a kind of path and holds its ordered list of layer types. It raises change notifications
 * through BaseViewModel when the name or the list is replaced.
 */
using Autodesk.Revit.DB;
using Elements.Geometry;
using RalveZo.Morphis.Models.Common;
using RalveZo.Morphis.Revit;
using RalveZo.Morphis.UI.LayoutGen;
using RalveZo.Morphis.UI.ViewModels;
using RalveZo.Morphis.Utilities;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RalveZo.Revit.Extensions;
using WinForms = System.Windows.Forms;

namespace RalveZo.Morphis.Models.Arch
{
    public class PathType : BaseViewModel
    {
        #region Fields
        private string nameValue;
        private List<PathLayerType> layers = new List<PathLayerType>();
        #endregion

        /// <summary>
        /// Both the public Name and this private property pass through here. A real change calls
        /// RegisterChangeEvent for "Name" and for "name".
        /// </summary>
        private string name
        {
            get { return this.nameValue; }
            set
            {
                if (string.Equals(this.nameValue, value))
                    return;

                this.nameValue = value;
                RegisterChangeEvent(nameof(Name));
                RegisterChangeEvent(nameof(name));
            }
        }

        /// <summary>
        /// On a change, the private setter has already reported Name, so RegisterChangeEvent
        /// receives "Name" a second time here, after RaisePropertyChangedEvent.
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set
            {
                if (string.Equals(this.name, value))
                    return;

                this.name = value;
                RaisePropertyChangedEvent(nameof(Name));
                RegisterChangeEvent(nameof(Name));
            }
        }

        public List<PathLayerType> Layers
        {
            get { return this.layers; }
            set
            {
                // Object.Equals on lists compares references. Assigning a different list with the
                // same contents still counts as a change, while adding to the current list raises
                // nothing.
                if (Equals(this.layers, value))
                    return;

                this.layers = value;
                RegisterChangeEvent(nameof(Layers));
            }
        }

        #region CTors
        public PathType(string name)
        {
            this.Name = name;
        }
        #endregion
    }
}
