/*
 * Wraps one ModuleType for the layout UI, forwarding edits to the model and raising change
 * notifications so bindings refresh. Changing colour also recolours every placed module of this
 * type in the active drawing, while changing density or target length asks
 * LayoutGdControlViewModel to rerun. Choosing a bake category reloads the family-type list on the
 * Revit execution queue, and the search text filters that list through a shared collection view.
 * Picking an element in Revit selects its type only if that type is already in the loaded list,
 * and deletion is handed to the callback given at construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using RalveZo.Common.Extensions;
using RalveZo.Common.UI.Commands;
using RalveZo.Morphis.Direct3D.Layout;
using RalveZo.Morphis.Models.Arch;
using RalveZo.Morphis.Revit;
using RalveZo.Morphis.UI.Helpers;
using RalveZo.Morphis.UI.ViewModels;
using RalveZo.Morphis.Utilities;
using RalveZo.Revit.CommandQueue;
using Color = System.Windows.Media.Color;

namespace RalveZo.Morphis.UI.LayoutGen
{
    /// <summary>
    /// Holds no copy of the module's name, colour, density or target length; those properties read
    /// and write the wrapped ModuleType directly.
    /// </summary>
    public class ModuleTypeViewModel : BaseViewModel
    {
        #region Public Properties incluide Actions & Commands

        /// <summary>
        /// The private setter is used only by the constructor, and it notifies every property
        /// derived from the model so a binding never shows values from a previous ModuleType.
        /// </summary>
        public ModuleType ModuleType
        {
            get => _moduleType;
            private set
            {
                if (Equals(_moduleType, value)) return;

                _moduleType = value;

                OnPropertyChanged(nameof(Id));
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(Color));
                OnPropertyChanged(nameof(Density));
                OnPropertyChanged(nameof(TargetLength));
                OnPropertyChanged(nameof(ModuleType));
            }
        }

        public Guid Id => ModuleType.Id;

        public string Name
        {
            get => ModuleType.Name;
            set
            {
                // Ordinal comparison means a change of letter case alone still counts as a new
                // name.
                if (string.Equals(Name, value, StringComparison.Ordinal)) return;

                ModuleType.Name = value;

                OnPropertyChanged(nameof(Name));
            }
        }

        public string TextElementSearch
        {
            get => _textElementSearch;
            set
            {
                if (string.Equals(_textElementSearch, value, StringComparison.Ordinal)) return;

                _textElementSearch = value;
                // Notifying ElementViewModels makes the binding re-read that property, whose
                // getter reassigns the filter and so re-applies the search.
                OnPropertyChanged(nameof(ElementViewModels));
                OnPropertyChanged(nameof(TextElementSearch));
            }
        }

        public Color Color
        {
            get => ModuleType.Color;
            set
            {
                if (Color.Equals(value)) return;

                // Alpha is forced to 153 whatever the picked colour has, so choosing opaque red
                // (255,255,0,0) stores (153,255,0,0).
                ModuleType.Color = Color.FromArgb(153, value.R, value.G, value.B);

                if (DrawLayoutCache.Instance.ActiveDrawing != null)
                {
                    // Gathers solids from the surface's own paths and then from every
                    // sub-surface's paths, so modules of this type are recoloured wherever they
                    // sit.
                    var modules = (from p in DrawLayoutCache.Instance.ActiveDrawing.SpaceSurface.AllPaths
                            from l in p.PathLayers
                            from m in l.Modules
                            where m.Type == ModuleType
                            select m.Solid)
                        .ToList();

                    modules.AddRange(from x in DrawLayoutCache.Instance.ActiveDrawing.SpaceSurface.SpaceSubSurfaces
                        from p in x.Paths
                        from l in p.PathLayers
                        from m in l.Modules
                        where m.Type == ModuleType
                        select m.Solid);

                    foreach (var solid in modules) solid.Color = ModuleType.Color;

                    // Setting NeedsRefresh and then refreshing the Revit view are both needed for
                    // the new colour to appear on screen.
                    DrawLayoutCache.Instance.ActiveDrawing.DrawingServer.NeedsRefresh = true;

                    DrawLayoutCache.Instance.ActiveDrawing.HostApplication.ActiveUIDocument.RefreshActiveView();
                }

                OnPropertyChanged(nameof(Color));
            }
        }

        public double Density
        {
            get => ModuleType.Density;
            set
            {
                if (Density == value) return;

                ModuleType.Density = value;
                // Only a real change reaches here, so an unchanged value does not trigger a rerun.
                LayoutGdControlViewModel.RunUpdate();
                OnPropertyChanged(nameof(Density));
            }
        }

        /// <summary>
        /// Lives only in this view model and is never written to ModuleType.
        /// </summary>
        public int InstanceCount
        {
            get => _instanceCount;
            set
            {
                if (_instanceCount == value) return;

                _instanceCount = value;
                OnPropertyChanged(nameof(InstanceCount));
            }
        }

        public double TargetLength
        {
            get => ModuleType.TargetLength;
            set
            {
                if (TargetLength == value) return;

                ModuleType.TargetLength = value;
                LayoutGdControlViewModel.RunUpdate();
                OnPropertyChanged(nameof(TargetLength));
            }
        }

        public ElementTypeViewModel SelectedRevitFamilyAndType
        {
            get => _revitFamilyAndType;
            set
            {
                if (Equals(_revitFamilyAndType, value)) return;

                _revitFamilyAndType = value;
                OnPropertyChanged(nameof(SelectedRevitFamilyAndType));
                // Clearing the selection to null leaves the model's previous RevitFamilyType in
                // place.
                if (_revitFamilyAndType != null) ModuleType.RevitFamilyType = _revitFamilyAndType.ElementId;
            }
        }

        /// <summary>
        /// The getter reads the local field rather than the model, so it shows 0 until this setter
        /// runs, and each change is then copied into ModuleType.
        /// </summary>
        public double RevitFamilyRotation
        {
            get => _revitFamilyRotation;
            set
            {
                if (_revitFamilyRotation == value) return;

                _revitFamilyRotation = value;
                OnPropertyChanged(nameof(RevitFamilyRotation));
                ModuleType.RevitFamilyRotation = _revitFamilyRotation;
            }
        }

        public ElementViewModel SelectedBakeRevitCategory
        {
            get => _revitCategory;
            set
            {
                if (value == _revitCategory) return;

                _revitCategory = value;
                OnPropertyChanged(nameof(SelectFamilyTypeCommand));
                OnPropertyChanged(nameof(SelectedBakeRevitCategory));
                // Reloads the family list for the new category, which also clears the current
                // family selection.
                UpdateRevitFamilies(_revitCategory.ElementId);
            }
        }

        /// <summary>
        /// Each read creates a new RelayCommand, so the notifications raised elsewhere for these
        /// command properties make bindings fetch a fresh one.
        /// </summary>
        public ICommand SelectFamilyTypeCommand =>
            new RelayCommand(_ => SelectFamilyTypeManually());

        public ICommand EditModuleCommand =>
            new RelayCommand(_ => EditModule());

        public ICommand DeleteModuleCommand =>
            new RelayCommand(_ => DeleteModule());

        public ModuleType GetModuleType()
        {
            return ModuleType;
        }

        public ObservableCollection<ElementViewModel> AvailableCategories
        {
            get => _availableCategories;
            set
            {
                if (Equals(AvailableCategories, value)) return;

                _availableCategories = value;
                OnPropertyChanged(nameof(AvailableCategories));
            }
        }

        public ObservableCollection<ElementTypeViewModel> AllRevitFamiliesFound { get; } =
            new ObservableCollection<ElementTypeViewModel>();

        public ObservableCollection<ElementViewModel> AllWallTypesFound { get; } =
            new ObservableCollection<ElementViewModel>();

        public ElementViewModel SelectedWallType
        {
            get => _selectedWallType;
            set
            {
                if (Equals(_selectedWallType, value)) return;

                _selectedWallType = value;
                OnPropertyChanged(nameof(SelectedWallType));
            }
        }

        /// <summary>
        /// Uses the default view WPF shares for AllRevitFamiliesFound, so every binding to this
        /// property sees the same filtered, current view.
        /// </summary>
        public ICollectionView ElementViewModels
        {
            get
            {
                var cvs = CollectionViewSource.GetDefaultView(AllRevitFamiliesFound);
                cvs.Filter = FilterFamilyTypesFromUserInput;
                return cvs;
            }

            private set
            {
                if (Equals(ElementViewModels, value)) return;
                OnPropertyChanged(nameof(ElementViewModels));
            }
        }

        public Action<ModuleTypeViewModel> OnDeleteClicked
        {
            get => _onDeleteClicked;
            set
            {
                if (Equals(OnDeleteClicked, value)) return;

                _onDeleteClicked = value;
                OnPropertyChanged(nameof(DeleteModuleCommand));
                OnPropertyChanged(nameof(OnDeleteClicked));
            }
        }

        #endregion


        #region Constructors
        
        /// <summary>
        /// Property setters are used here rather than fields so the initial values raise the same
        /// notifications as later edits.
        /// </summary>
        public ModuleTypeViewModel(ModuleType moduleType, Action<ModuleTypeViewModel> onDeleteClicked)
        {
            ModuleType = moduleType;
            OnDeleteClicked = onDeleteClicked;

            // Each supported category pair becomes an ElementViewModel whose second value is cast
            // to an integer id; that id is later cast back to BuiltInCategory.
            AvailableCategories = RevitState.SupportedCategories.Select(c => new ElementViewModel(c.Item1, (int)c.Item2)).ToObservableCollection();
            AllWallTypesFound = RevitSelectionUtilities.GetAvailableWallTypes(RevitState.UiApplication.ActiveUIDocument.Document).ToObservableCollection();
        }
        #endregion


        #region Commands related methods

        /// <summary>
        /// The category id arrives as an int because ElementViewModel stores ids that way.
        /// </summary>
        private void UpdateRevitFamilies(int revitCategoryId)
        {
            var category = (BuiltInCategory)revitCategoryId;

            // Revit document access runs inside the Revit execution queue rather than directly on
            // the UI call.
            RevitExecutionQueue.EnqueueWait(() =>
            {
                SelectedRevitFamilyAndType = null;
                AllRevitFamiliesFound.Clear();

                var newFamilyAndTypes = RevitSelectionUtilities.GetAvailableFamilyTypesFromCategory(RevitState.UiApplication.ActiveUIDocument.Document, category);

                // With no matches the list stays empty and the selection stays null.
                if (!newFamilyAndTypes.Any()) return;

                // Sorting by ElementName gives the drop-down an alphabetical order.
                var fTypeViewModels = newFamilyAndTypes
                    .OrderBy(x => x.ElementName).ToList()
                    .Select(e => new ElementTypeViewModel(e.ElementName, e.ElementId))
                    .ToList();

                AllRevitFamiliesFound.AddRange(fTypeViewModels);
            });
        }

        /// <summary>
        /// Returns true for every item when the search is empty; otherwise it does a
        /// case-insensitive substring test, so "door" matches "Single Door". If an exception is
        /// raised the item is hidden.
        /// </summary>
        private bool FilterFamilyTypesFromUserInput(object item)
        {
            try
            {
                if (string.IsNullOrEmpty(TextElementSearch)) return true;

                return (item as ElementTypeViewModel).ElementName.ToUpper().Contains(TextElementSearch.ToUpper());
            }
            catch (MorphisException e)
            {
                Debug.WriteLine(e.Message);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("FilterFamilyTypesFromUserInput - ERROR", "Error: " + e.Message, false);
            }
            
            return false;
        }

        /// <summary>
        /// The pick is restricted to the chosen bake category, and the result is accepted only if
        /// the picked element's type is already in AllRevitFamiliesFound, so the selection always
        /// comes from the loaded list.
        /// </summary>
        private void SelectFamilyTypeManually()
        {
            try
            {
                if (SelectedBakeRevitCategory == null) return;

                // Clearing the search first lets the newly selected type show in the filtered
                // view.
                TextElementSearch = string.Empty;
                var uiDocument = new UIDocument(RevitState.UiApplication.ActiveUIDocument.Document);
                var selectionFilter = new SelectElementsFilter(SelectedBakeRevitCategory.ElementId);
                var reference = uiDocument.Selection.PickObject(ObjectType.Element, selectionFilter);

                if (reference == null || reference.ElementId == ElementId.InvalidElementId) return;

                var element = RevitState.UiApplication.ActiveUIDocument.Document.GetElement(reference.ElementId);

                if (element == null) return;

                // A placed instance is picked, but the module stores its type, so the type id is
                // looked up here.
                var elementTypeID = element.GetTypeId();

                if (elementTypeID == ElementId.InvalidElementId) return;

                if (!(RevitState.UiApplication.ActiveUIDocument.Document.GetElement(elementTypeID) is Autodesk.Revit.DB.ElementType elementType)) return;

                // Matching uses the integer value of the Revit id, since ElementTypeViewModel
                // keeps ids as ints.
                if (!AllRevitFamiliesFound.Any(x => x.ElementId.Equals(elementType.Id.IntegerValue))) return;

                SelectedRevitFamilyAndType = AllRevitFamiliesFound.FirstOrDefault(x => x.ElementId.Equals(elementType.Id.IntegerValue));
            }
            catch(MorphisException e)
            {
                Debug.WriteLine(e.Message);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("SelectFamilyTypeManually - ERROR", "Error: " + e.Message, false);
            }
        }

        private void EditModule()
        {
            try
            {
                // Passes this view model as the dialog's data together with the edit-module
                // template.
                LayoutGdWindowView.OpenDialogHost(this, HostDataTemplate.EditModule);
            }
            catch (MorphisException e)
            {
                Debug.WriteLine(e.Message);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Edit Mode - ERROR", "Error: " + e.Message, false);
            }
        }

        private void DeleteModule()
        {
            // The owner decides how to remove this entry; the view model does not remove itself.
            OnDeleteClicked.Invoke(this);
        }
        #endregion


        #region Privates variables & some seters&geters methods & helpers
        private ModuleType _moduleType;

        private string _textElementSearch;
        private int _instanceCount;

        /// <summary>
        /// Backs SelectedRevitFamilyAndType; a non-null value is also copied into
        /// ModuleType.RevitFamilyType.
        /// </summary>
        private ElementTypeViewModel _revitFamilyAndType;
        private double _revitFamilyRotation;

        /// <summary>
        /// Backs SelectedBakeRevitCategory; its ElementId drives both the family list and the pick
        /// filter.
        /// </summary>
        private ElementViewModel _revitCategory;
        private ObservableCollection<ElementViewModel> _availableCategories;
        private ElementViewModel _selectedWallType;
        private Action<ModuleTypeViewModel> _onDeleteClicked;
        #endregion


        /// <summary>
        /// Used by Revit's element picker to limit which elements can be picked while the user
        /// chooses a family type.
        /// </summary>
        public class SelectElementsFilter : ISelectionFilter
        {
            private int CategoryToFilterBy { get; }

            public SelectElementsFilter(int categoryToFilterBy)
            {
                CategoryToFilterBy = categoryToFilterBy;
            }

            /// <summary>
            /// Elements without a category are rejected, and others are accepted only when their
            /// category's integer id equals the one given at construction.
            /// </summary>
            public bool AllowElement(Element element)
            {
                if (element.Category == null) return false;

                if (element.Category.Id.IntegerValue == CategoryToFilterBy) return true;

                return false;
            }

            /// <summary>
            /// Returning false means no sub-element references such as faces or edges can be
            /// picked, only whole elements.
            /// </summary>
            public bool AllowReference(Reference refer, XYZ point)
            {
                return false;
            }
        }
    }
}
