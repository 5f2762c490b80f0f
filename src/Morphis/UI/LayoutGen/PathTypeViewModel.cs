/*
 * Wraps one PathType for the tree view and holds the view models of its layers in an observable
 * collection that starts empty and is filled from outside. Its three commands forward to the
 * matching commands on the shared LayoutGdControlViewModel.Instance, passing this instance so the
 * singleton can tell which path type was acted on. Failures are written to debug output and
 * reported as analytics events instead of propagating to the caller.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Diagnostics;

using RalveZo.Common.UI.Commands;
using RalveZo.Morphis.Models.Arch;
using RalveZo.Morphis.UI.ViewModels;
using RalveZo.Morphis.Revit;

namespace RalveZo.Morphis.UI.LayoutGen
{
    // The PathType Tree View Model is bound to the UI
    // This class only manages the view for each PathType
    public class PathTypeViewModel : BaseViewModel
    {
        private PathType _pathType;
        public PathType PathType
        {
            get => _pathType; set
            {
                if (Equals(_pathType, value))
                    return;
                _pathType = value;
                OnPropertyChanged(nameof(PathType));
            }
        }

        /// <summary>
        /// Starts as an empty collection so bindings have a collection before any layers are added.
        /// </summary>
        private ObservableCollection<PathLayerTypeViewModel> _layerViewModels = new ObservableCollection<PathLayerTypeViewModel>();
        public ObservableCollection<PathLayerTypeViewModel> LayerViewModels
        {
            get => _layerViewModels; set
            {
                // Compares through the getter, which returns the same field, so assigning the
                // current collection again raises no notification.
                if (Equals(LayerViewModels, value))
                    return;
                _layerViewModels = value;
                OnPropertyChanged(nameof(LayerViewModels));
            }
        }

        public PathTypeViewModel(PathType pathType)
        {
            // Set through the property, so construction raises PropertyChanged for PathType.
            PathType = pathType;
        }

        // The ICommands delegate back to the parent LayoutGdControl's view model
        public ICommand AddPathLayerTypeCommand => new RelayCommand(_ => AddPathLayerType());
        /// <summary>
        /// Each read builds a new RelayCommand around the private method it names.
        /// </summary>
        public ICommand RunUpdateCommand => new RelayCommand(_ => RunUpdate());
        public ICommand RemovePathTypeCommand => new RelayCommand(_ => RemovePathType());

        #region Command Functions
        private void AddPathLayerType()
        {
            try
            {
                LayoutGdControlViewModel.Instance.AddPathLayerTypeCommand.Execute(this);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Add Path Layer Type", "Error: " + e.Message);
            }
        }

        private void RunUpdate()
        {
            try
            {
                // Unlike the layer view model, which passes null, this passes itself to the shared
                // update command.
                LayoutGdControlViewModel.Instance.RunUpdateCommand.Execute(this);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Run Update from Path Type View Model", "Error: " + e.Message);
            }
        }

        private void RemovePathType()
        {
            try
            {
                // The shared view model receives this instance as the command parameter to
                // identify the path type being removed.
                LayoutGdControlViewModel.Instance.RemovePathTypeCommand.Execute(this);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Remove Path Type", "Error: " + e.Message);
            }
        }
        #endregion
    }
}
