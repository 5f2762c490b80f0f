/*
 * Describes a kind of module: its display name, target length, color, Revit family type and
 * rotation, density, and whether walls are baked. Each setter ignores a value equal to the current
 * one. Otherwise it stores the value and calls RegisterChangeEvent with the property name, so only
 * real changes are reported. The Guid Id is fixed at construction.
 */
using System;
using System.Windows.Media;
using RalveZo.Morphis.UI.ViewModels;

namespace RalveZo.Morphis.Models.Arch
{
    public class ModuleType : BaseViewModel
    {
        #region Props

        /// <summary>
        /// Required for Bridge Connection
        /// </summary>
        public Guid Id { get; }

        private double targetLength;
        /// <summary>
        /// Defaults to 50, since neither constructor takes a density.
        /// </summary>
        private double density = 50;
        private string name;
        private double revitFamilyRotation;
        private Color color;
        private int revitFamilyType;
        private bool bakeWalls;

        public double TargetLength
        {
            get => targetLength;
            set
            {
                // Doubles are compared exactly, so any nonzero difference, however tiny, counts as
                // a change.
                if (targetLength == value) return;
                targetLength = value;
                RegisterChangeEvent(nameof(TargetLength));
            }
        }

        public string Name
        {
            get => name;
            set
            {
                // Ordinal comparison means a change of case alone counts as a new name. Setting
                // null when the name is already null is ignored.
                if (string.Equals(name, value, StringComparison.Ordinal)) return;
                name = value;
                RegisterChangeEvent(nameof(Name));
            }
        }

        public Color Color
        {
            get => color;
            set
            {
                // Color here is the WPF struct, so this calls its static Equals, which compares
                // channel values. Assigning the same ARGB again raises nothing.
                if (Color.Equals(color, value)) return;
                color = value;
                RegisterChangeEvent(nameof(Color));
            }
        }

        public int RevitFamilyType
        {
            get => revitFamilyType;
            set
            {
                if (revitFamilyType == value) return;
                revitFamilyType = value;
                RegisterChangeEvent(nameof(RevitFamilyType));
            }
        }

        public double RevitFamilyRotation
        {
            get => revitFamilyRotation;
            set
            {
                if (revitFamilyRotation == value) return;
                revitFamilyRotation = value;
                RegisterChangeEvent(nameof(RevitFamilyRotation));
            }
        }

        /// <summary>
        /// Desired population for this module *per 1000sf*
        /// </summary>
        public double Density
        {
            get => density;
            set
            {
                if (density == value) return;
                density = value;
                RegisterChangeEvent(nameof(Density));
            }
        }

        public bool BakeWalls
        {
            get => bakeWalls;
            set
            {
                if (bakeWalls == value) return;
                bakeWalls = value;
                RegisterChangeEvent(nameof(BakeWalls));
            }
        }

        #endregion

        #region CTors

        /// <summary>
        /// Generates a fresh Guid, so two types built with the same arguments still differ by Id.
        /// </summary>
        public ModuleType(string typeName, double targetLength, Color color) : this(Guid.NewGuid(), typeName, targetLength, color)
        {
        }

        //use this ctor when programmatically needing to override the guid (which is typically or often generated on ctor)
        public ModuleType(Guid id, string typeName, double targetLength, Color color)
        {
            // Assigning through the setters means the constructor raises a change event for each
            // value that differs from its field default. For example, TargetLength 10 against 0
            // raises one, but a target length of 0 does not.
            Id = id;
            Name = typeName;
            TargetLength = targetLength;
            Color = color;
        }

        #endregion
    }
}
