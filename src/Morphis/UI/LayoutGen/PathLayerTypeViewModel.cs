/*
 * Wraps one PathLayerType for the path layer widgets, holding its parent path type view model and
 * width limits and raising change notifications through BaseViewModel. The modules it can offer
 * come from the shared LayoutGdControlViewModel.Instance collection, and SelectedModules is
 * rebuilt from that collection on every read. Its commands contain no logic of their own: they
 * forward to the singleton's commands, and any exception is written to debug output and sent as an
 * analytics event instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Windows.Input;

using RalveZo.Common.UI.Commands;
using RalveZo.Morphis.Models.Arch;
using RalveZo.Morphis.UI.ViewModels;
using RalveZo.Morphis.Revit;

namespace RalveZo.Morphis.UI.LayoutGen
{
    // PathLayer View Model is the view model for the path layer widgets, path layer list of selected modules, etc.
    public class PathLayerTypeViewModel : BaseViewModel
    {
        private PathLayerType _pathLayerType;
        public PathLayerType PathLayerType
        {
            get => _pathLayerType; set
            {
                // The Equals check skips notifications when the same layer is assigned again.
                if (Equals(_pathLayerType, value))
                    return;
                _pathLayerType = value;
                // SelectedModules is derived from the layer's ModuleTypes, so its bindings must
                // re-read it whenever the layer is replaced.
                OnPropertyChanged(nameof(SelectedModules));
                OnPropertyChanged(nameof(PathLayerType));
            }
        }

        private PathTypeViewModel _parentViewModel;
        public PathTypeViewModel ParentViewModel
        {
            get => _parentViewModel; set
            {
                if (Equals(_parentViewModel, value)) return;
                _parentViewModel = value;
                OnPropertyChanged(nameof(ParentViewModel));
            }
        }

        /// <summary>
        /// Defaults are 20.0 for MaxWidth and 0.5 for MinWidth, and both setters notify only when
        /// the value differs by exact equality.
        /// </summary>
        private double _maxWidth = 20.0;
        public double MaxWidth
        {
            get { return _maxWidth; }
            set
            {
                if (_maxWidth == value) return;
                _maxWidth = value;
                OnPropertyChanged(nameof(MaxWidth));
            }
        }

        private double _minWidth = 0.5;
        public double MinWidth
        {
            get { return _minWidth; }
            set
            {
                if (_minWidth == value) return;
                _minWidth = value;
                OnPropertyChanged(nameof(MinWidth));
            }
        }

        public ObservableCollection<ModuleTypeViewModel> AvailableModules
        {
            get
            {
                return LayoutGdControlViewModel.Instance.ModuleTypeViewModels;
            }
        }

        // Return a list of Selected module types for display in the TreeView
        public List<ModuleTypeViewModel> SelectedModules
        {
            get
            {
                // Order follows AvailableModules, not the layer's own list: with A, B and C
                // available and the layer holding C and A, the result is [A, C].
                return AvailableModules.Where(m => { return PathLayerType.ModuleTypes.Contains(m.GetModuleType()); }).ToList();
            }
        }

        public PathLayerTypeViewModel(PathLayerType pathLayerType, PathTypeViewModel parentViewModel)
        {
            // Assigning through the properties raises PropertyChanged for SelectedModules,
            // PathLayerType and ParentViewModel during construction.
            this.PathLayerType = pathLayerType;
            this.ParentViewModel = parentViewModel;
        }

        // The ICommands delegate back to the parent LayoutGdControl's view model
        public ICommand PathLayerModulesSelectionChangedCommand => new RelayCommand(_ => PathLayerModules_SelectionChanged());
        /// <summary>
        /// Each read of these command properties builds a new RelayCommand around one of the
        /// private methods below.
        /// </summary>
        public ICommand RemovePathLayerTypeCommand => new RelayCommand(_ => RemovePathLayerType());

        #region Command Functions
        private void PathLayerModules_SelectionChanged()
        {
            try
            {
                // Passes null, so the shared update is not told which layer changed.
                LayoutGdControlViewModel.Instance.RunUpdateCommand.Execute(null);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Modules Selection Changed", "Error: " + e.Message);
            }
        }

        private void RemovePathLayerType()
        {
            try
            {
                // Passes this so the shared view model knows which layer view model to remove.
                LayoutGdControlViewModel.Instance.RemovePathLayerTypeCommand.Execute(this);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Remove Path Layer Type", "Error: " + e.Message);
            }
        }
        #endregion
    }
}
