/*
 * Backs the layout tool window: it holds the editable module types and path types, the picked
 * space surface and the selected path, and turns button commands into calls on the shared
 * DrawLayoutCache, which keeps one DrawLayout per space surface. Edits to types are written back
 * through RevitState.LayoutGenSettings.UpdateSettingsFromViewModels and then redrawn through
 * RunUpdate. RunUpdate throttles with two static timers: a 40 ms timer re-opens updates and a 250
 * ms one-shot timer queues a trailing update. Work that touches the Revit document is queued on
 * ThreadRouter.Main through RevitExecutionQueue. The constructor publishes itself as Instance and
 * attaches the timer handlers, and Dispose detaches them.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using RalveZo.Common.UI.Commands;
using RalveZo.Revit;
using RalveZo.Revit.CommandQueue;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Extensions;
using RalveZo.Revit.Geometry;
using RalveZo.Morphis.Direct3D.Core;
using RalveZo.Morphis.Direct3D.Layout;
using RalveZo.Morphis.Models.Arch;
using RalveZo.Morphis.Models.Common;
using RalveZo.Morphis.Models.Settings;
using RalveZo.Morphis.Revit;
using RalveZo.Morphis.State;
using RalveZo.Morphis.UI.AppSettings;
using RalveZo.Morphis.UI.ViewModels;
using RalveZo.Morphis.Utilities;
using ThirdParty.Revit;
using Vector3 = Elements.Geometry.Vector3;

#endregion

namespace RalveZo.Morphis.UI.LayoutGen
{
    /// <summary>
    /// View model bound by the layout window; several members are static, so their state is shared
    /// by every instance and reachable from static callers such as RunUpdate and
    /// SelectArrayOrientation_OnClick.
    /// </summary>
    public class LayoutGdControlViewModel : BaseControlViewModel
    {
        #region Jig

        /// <summary>
        /// Throttle timer: started by the constructor and after each successful RunUpdate, and its
        /// handler sets updateAllowed and stops the timer, so each Start yields one tick 40 ms
        /// later.
        /// </summary>
        private static System.Timers.Timer updateDelayTimer = new System.Timers.Timer() { Interval = 40 };
        /// <summary>
        /// Trailing-update timer: every blocked RunUpdate restarts it as a one-shot, so it only
        /// fires once 250 ms pass with no further blocked calls, and it then queues one more
        /// RunUpdate.
        /// </summary>
        private static System.Timers.Timer lastUpdateDelayTimer = new System.Timers.Timer() { Interval = 250 };
        /// <summary>
        /// Gate read by RunUpdate. It is false from start-up until the first 40 ms tick after a
        /// constructor runs, and it is false again for 40 ms after each update; it is written from
        /// the timer's thread-pool thread.
        /// </summary>
        private static bool updateAllowed = false;

        #endregion

        #region Static Settings Variables

        /// <summary>
        /// Set to false by DrawPath_OnClick and to true by DrawPolyPath_OnClick, just before
        /// DrawPathCommon resumes the jig.
        /// </summary>
        public static bool DrawConnectedPath { get; set; } = false;

        /// <summary>
        /// Settings shared by all instances; the instance properties InnerArray to ObjectWidth
        /// below return these values read-only and raise no change notice when they are assigned.
        /// </summary>
        public static bool _innerArray = true;
        public static bool _hasPerimeterPaths = true;
        public static bool _innerArrayRows = false;
        /// <summary>
        /// Defaults for array row spacing and object width; the numbers are used as they stand,
        /// with no unit conversion in this class.
        /// </summary>
        public static double _arrayRowSpacing = 20;
        public static double _objectWidth = 16;
        /// <summary>
        /// Private backing field, so writes go through LayerEndsFlushToPerimeter, which also
        /// triggers a throttled redraw.
        /// </summary>
        private static bool _layerEndsFlushToPerimeter = true;

        #endregion

        #region Properties

        #region Singleton Instance

        /// <summary>
        /// Set by the constructor, so it refers to the most recently constructed view model.
        /// </summary>
        public static LayoutGdControlViewModel Instance { get; private set; }

        #endregion

        #region Label States

        /// <summary>
        /// Title text built from the running app version in RevitState.
        /// </summary>
        public string WindowName => @"RalveZo Morphis v" + RevitState.AppVersion;

        /// <summary>
        /// Label for the picked Revit element; it starts as "None", and an ordinal comparison skips
        /// the notice when the text is unchanged.
        /// </summary>
        public string SelectedElementName { get => _selectedElementName;
            set {
                if (string.Equals(_selectedElementName, value, StringComparison.Ordinal)) return;
                _selectedElementName = value;
                OnPropertyChanged(nameof(SelectedElementName));
            }
        }

        #endregion

        #region Selected Path

        /// <summary>
        /// Selecting a path also copies its type and justification into the two editors below.
        /// Because the new path is stored first, those setters find SelectedPath already holding
        /// the same values and return without a redraw. Setting null leaves both editors as they
        /// were.
        /// </summary>
        public Path SelectedPath {
            get => selectedPath;
            set {
                if (Equals(SelectedPath, value)) return;
                selectedPath = value;

                if (value != null)
                {
                    // Matches the view model by its PathType; if the path's type is not in
                    // PathTypeViewModels, the editor is set to null.
                    SelectedInstancePathType = PathTypeViewModels.FirstOrDefault(x => x.PathType == value.PathType);
                    SelectedPathJustification = SelectedPath.PathJustification;
                }
                OnPropertyChanged(nameof(SelectedPath));
            }
        }

        /// <summary>
        /// Private wrapper around _selectedPath that raises change notices for both the public and
        /// the private name.
        /// </summary>
        private Path selectedPath { get => _selectedPath;
            set {
                if (Equals(_selectedPath, value)) return;
                _selectedPath = value; OnPropertyChanged(nameof(SelectedPath));
                OnPropertyChanged(nameof(selectedPath));
            }
        }

        /// <summary>
        /// Editor for the selected path's type. When the user picks a different type, it is written
        /// onto the path and the layout is regenerated at once through the unthrottled
        /// RunUpdateSingle.
        /// </summary>
        public PathTypeViewModel SelectedInstancePathType { get => selectedInstancePathType; set
            {
                if (Equals(selectedInstancePathType, value)) return;
                selectedInstancePathType = value;
                OnPropertyChanged(nameof(SelectedInstancePathType));

                // With no selected path, or a cleared choice, only the editor value changes.
                if (value == null || SelectedPath == null) return;
                if (SelectedPath.PathType == value.PathType) return;
                SelectedPath.PathType = value.PathType;
                RunUpdateSingle();
            }
        }

        /// <summary>
        /// Same pattern as SelectedInstancePathType: a changed justification is written onto the
        /// selected path and regenerated at once.
        /// </summary>
        public PathJustification SelectedPathJustification { get => selectedPathJustification; set
            {
                if (selectedPathJustification == value) return;
                selectedPathJustification = value;
                OnPropertyChanged(nameof(SelectedPathJustification));

                if (SelectedPath == null) return;
                if (SelectedPath.PathJustification == value) return;
                SelectedPath.PathJustification = value;
                RunUpdateSingle();
            }
        }

        #endregion

        #region Selected Space Surface

        /// <summary>
        /// Active space surface; the command properties it notifies build a new RelayCommand on
        /// each get, so the notice makes bindings fetch fresh command objects.
        /// </summary>
        public SpaceSurface SelectedSpaceSurface
        {
            get => _selectedSpaceSurface;
            set
            {
                if (Equals(_selectedSpaceSurface, value)) return;
                _selectedSpaceSurface = value;
                OnPropertyChanged(nameof(SelectRoomCommand));
                OnPropertyChanged(nameof(DrawNewSolutionCommand));
                OnPropertyChanged(nameof(SelectedSpaceSurface));
            }
        }
        #endregion

        #region Module Types

        /// <summary>
        /// Module type editors; replacing the collection also notifies ModuleTypes, which is
        /// derived from it.
        /// </summary>
        public ObservableCollection<ModuleTypeViewModel> ModuleTypeViewModels
        {
            get => _moduleTypes;
            set
            {
                if (Equals(ModuleTypeViewModels, value)) return;
                _moduleTypes = value;
                OnPropertyChanged(nameof(ModuleTypes));
                OnPropertyChanged(nameof(AddModuleCommand));
                OnPropertyChanged(nameof(RemoveModuleCommand));
                OnPropertyChanged(nameof(ModuleTypeViewModels));
            }
        }

        /// <summary>
        /// Rebuilt on every read by calling GetModuleType on each view model, in collection order.
        /// </summary>
        public List<ModuleType> ModuleTypes => ModuleTypeViewModels
            .Select(m => m.GetModuleType())
            .ToList();

        #endregion

        #region Path Types

        /// <summary>
        /// Path type editors; the three default types are added to this collection in the
        /// constructor.
        /// </summary>
        public ObservableCollection<PathTypeViewModel> PathTypeViewModels
        {
            get => _pathTypes;
            set
            {
                if (Equals(PathTypeViewModels, value)) return;
                _pathTypes = value;
                OnPropertyChanged(nameof(AddModuleCommand));
                OnPropertyChanged(nameof(RemoveModuleCommand));
                OnPropertyChanged(nameof(AddPathTypeCommand));
                OnPropertyChanged(nameof(RemovePathTypeCommand));
                OnPropertyChanged(nameof(AddPathLayerTypeCommand));
                OnPropertyChanged(nameof(RemovePathLayerTypeCommand));
                OnPropertyChanged(nameof(PathTypeViewModels));
            }
        }

        /// <summary>
        /// Created at field initialisation so that CreateDefaultSelectedPathTypeViewModels can add
        /// to it during construction.
        /// </summary>
        private ObservableCollection<PathTypeViewModel> _pathTypes = new ObservableCollection<PathTypeViewModel>();

        /// <summary>
        /// Type applied to perimeter paths by PerimeterPathChange; when it is deleted,
        /// ReassignDeletedPathTypeSelection picks a replacement.
        /// </summary>
        public PathTypeViewModel SelectedPerimeterPathTypeVM {
            get => _selectedPerimeterPathTypeVM;
            set
            {
                if (Equals(_selectedPerimeterPathTypeVM, value)) return;
                _selectedPerimeterPathTypeVM = value;
                OnPropertyChanged(nameof(RemovePathTypeCommand));
                OnPropertyChanged(nameof(PerimeterPathChangeCommand));
                OnPropertyChanged(nameof(SelectedPerimeterPathTypeVM));
            }
        }

        /// <summary>
        /// Type stamped on every new ClickedPathPoints entry by DrawPathCommon and
        /// PickPath_OnClick, so both read it without a null check.
        /// </summary>
        public PathTypeViewModel SelectedUserDrawnPathTypeVM
        {
            get => _selectedUserDrawnPathTypeVM;
            set
            {
                if (Equals(_selectedUserDrawnPathTypeVM, value)) return;
                _selectedUserDrawnPathTypeVM = value;
                OnPropertyChanged(nameof(RemovePathTypeCommand));
                OnPropertyChanged(nameof(DrawPathCommand));
                OnPropertyChanged(nameof(PickPathCommand));
                OnPropertyChanged(nameof(DrawPolyPathCommand));
                OnPropertyChanged(nameof(SelectedUserDrawnPathTypeVM));
            }
        }

        /// <summary>
        /// Justification for new user-drawn paths; it is reset to Left whenever the user-drawn type
        /// is replaced or first set.
        /// </summary>
        public PathJustification SelectedUserDrawnPathJustification
        {
            get => _selectedUserDrawnPathJustification;
            set
            {
                if (_selectedUserDrawnPathJustification == value) return;
                _selectedUserDrawnPathJustification = value;
                OnPropertyChanged(nameof(SelectedUserDrawnPathJustification));
            }
        }

        /// <summary>
        /// Inner array path type; when it is deleted, a replacement with module-bearing layers is
        /// chosen.
        /// </summary>
        public PathTypeViewModel SelectedInnerArrayPathTypeVM
        {
            get => _selectedInnerArrayPathTypeVM;
            set
            {
                if (Equals(_selectedInnerArrayPathTypeVM, value)) return;
                _selectedInnerArrayPathTypeVM = value;
                OnPropertyChanged(nameof(RemovePathTypeCommand));
                OnPropertyChanged(nameof(SelectedInnerArrayPathTypeVM));
            }
        }

        /// <summary>
        /// Terminating type for inner arrays; it has no default and stays null until set through
        /// this property.
        /// </summary>
        public PathTypeViewModel InnerArrayTerminatingPathTypeVM
        {
            get => _innerArrayTerminatingPathTypeVM;
            set
            {
                if (Equals(_innerArrayTerminatingPathTypeVM, value)) return;
                _innerArrayTerminatingPathTypeVM = value;
                OnPropertyChanged(nameof(InnerArrayTerminatingPathTypeVM));
            }
        }

        /// <summary>
        /// Built on each read from every PathJustification value, in the enum's declaration order.
        /// </summary>
        public IList<PathJustification> PathJustifications =>
            Enum.GetValues(typeof(PathJustification)).Cast<PathJustification>().ToList();

        #endregion

        #region Settings Window Values

        /// <summary>
        /// Display settings editor owned by this view model for the whole of its life.
        /// </summary>
        public DisplaySettingsViewModel CurrentDisplaySettings { get; } = new DisplaySettingsViewModel();

        /// <summary>
        /// Instance getters so the window can bind to the static settings fields; they never raise
        /// change notices.
        /// </summary>
        public bool InnerArray => _innerArray;
        public bool HasPerimeterPaths => _hasPerimeterPaths;
        public bool InnerArrayRows => _innerArrayRows;
        public double ArrayRowSpacing => _arrayRowSpacing;
        public double ObjectWidth => _objectWidth;

        /// <summary>
        /// Static setter with no equality check: every assignment calls RunUpdate, even for the
        /// same value, and that call may be throttled.
        /// </summary>
        public static bool LayerEndsFlushToPerimeter
        {
            get => _layerEndsFlushToPerimeter;
            set
            {
                _layerEndsFlushToPerimeter = value;
                RunUpdate();
            }
        }

        /// <summary>
        /// Bindable flag; a notice is raised only when the value actually changes.
        /// </summary>
        public bool RegenInProgress
        {
            get => _regenInProgress;
            set
            {
                if (_regenInProgress == value) return;
                _regenInProgress = value;
                OnPropertyChanged(nameof(RegenInProgress));
            }
        }

        /// <summary>
        /// Set to true by DrawPathCommon when a path drawing starts.
        /// </summary>
        public bool DrawInProgress
        {
            get => _drawInProgress;
            set
            {
                if (_drawInProgress == value) return;
                _drawInProgress = value;
                OnPropertyChanged(nameof(DrawInProgress));
            }
        }

        /// <summary>
        /// Stored in RevitState.LiveChanges rather than in this object. BakeToRevit_OnClick writes
        /// RevitState.LiveChanges directly, so its toggling raises no notice here.
        /// </summary>
        public bool LiveDocChanges
        {
            get => RevitState.LiveChanges;
            set
            {
                if (LiveDocChanges == value) return;
                RevitState.LiveChanges = value;
                OnPropertyChanged(nameof(LiveDocChanges));
            }
        }

        /// <summary>
        /// Plain bindable flag; a notice is raised only when the value changes.
        /// </summary>
        public bool BakePerimeterModuleWalls
        {
            get => _bakePerimeterModuleWalls;
            set
            {
                if (_bakePerimeterModuleWalls == value) return;
                _bakePerimeterModuleWalls = value;
                OnPropertyChanged(nameof(BakePerimeterModuleWalls));
            }
        }

        /// <summary>
        /// UI mirror of the active drawing's edit mode, kept in step by EditMode_OnClick.
        /// </summary>
        public bool UIIsEditModeOn
        {
            get => _uiIsEditModeOn;
            set
            {
                if (_uiIsEditModeOn == value) return;
                _uiIsEditModeOn = value;
                OnPropertyChanged(nameof(UIIsEditModeOn));
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each command property returns a new RelayCommand. The parameterless lambdas discard the
        /// binding parameter, while the method-group forms receive it; this one expects the window
        /// to close.
        /// </summary>
        public ICommand LogoutCommand
        {
            get { return new RelayCommand(LogoutUser); }
        }

        public ICommand SelectRoomCommand
        {
            get { return new RelayCommand(_ => SelectRevitElement_OnClick()); }
        }

        public ICommand AddModuleCommand
        {
            get { return new RelayCommand(_ => AddModule_OnClick()); }
        }

        /// <summary>
        /// Receives the ModuleTypeViewModel to remove as its parameter; each module view model is
        /// also given RemoveModule_OnClick directly as a callback.
        /// </summary>
        public ICommand RemoveModuleCommand
        {
            get { return new RelayCommand(RemoveModule_OnClick); }
        }

        public ICommand AddPathTypeCommand
        {
            get { return new RelayCommand(_ => AddPathType_OnClick()); }
        }

        /// <summary>
        /// Parameter is the PathTypeViewModel to delete.
        /// </summary>
        public ICommand RemovePathTypeCommand
        {
            get { return new RelayCommand(RemovePathType_OnClick); }
        }

        /// <summary>
        /// Parameter is the PathTypeViewModel that receives the new layer.
        /// </summary>
        public ICommand AddPathLayerTypeCommand
        {
            get { return new RelayCommand(AddPathLayerType_OnClick); }
        }

        /// <summary>
        /// Parameter is the PathLayerTypeViewModel to delete.
        /// </summary>
        public ICommand RemovePathLayerTypeCommand
        {
            get { return new RelayCommand(RemovePathLayerType_OnClick); }
        }

        public ICommand DrawNewSolutionCommand
        {
            get { return new RelayCommand(_ => DrawNewSolution_OnClick()); }
        }

        public ICommand DeleteSolutionCommand
        {
            get { return new RelayCommand(_ => DeleteSolution_OnClick()); }
        }

        public ICommand RegenSolutionCommand
        {
            get { return new RelayCommand(_ => RegenSolution_OnClick()); }
        }

        public ICommand EditModeCommand
        {
            get { return new RelayCommand(_ => EditMode_OnClick()); }
        }

        public ICommand DrawPathCommand
        {
            get { return new RelayCommand(_ => DrawPath_OnClick()); }
        }

        public ICommand PickPathCommand
        {
            get { return new RelayCommand(_ => PickPath_OnClick()); }
        }

        public ICommand DrawPolyPathCommand
        {
            get { return new RelayCommand(_ => DrawPolyPath_OnClick()); }

        }

        public ICommand BakeToRevitCommand
        {
            get { return new RelayCommand(_ => BakeToRevit_OnClick()); }
        }

        public ICommand BakeLinesToRevitCommand
        {
            get { return new RelayCommand(_ => BakeLinesToRevit_OnClick()); }
        }

        /// <summary>
        /// Parameter is the Path to delete, as shown in the selected path panel.
        /// </summary>
        public ICommand DeletePathCommand
        {
            get { return new RelayCommand(DeletePath_OnClick); }
        }

        public ICommand SelectArrayOrientationCommand
        {
            get { return new RelayCommand(_ => SelectArrayOrientation_OnClick()); }
        }

        /// <summary>
        /// Goes through the throttled RunUpdate, so rapid clicks collapse into one trailing update.
        /// </summary>
        public ICommand RunUpdateCommand
        {
            get { return new RelayCommand(_ => RunUpdate()); }
        }

        /// <summary>
        /// Applies the current perimeter type selection to existing perimeter paths.
        /// </summary>
        public ICommand PerimeterPathChangeCommand
        {
            get { return new RelayCommand(_ => PerimeterPathChange()); }
        }

        //Open Settings Dialog
        public ICommand OpenSettingDialogCommand
        {
            get { return new RelayCommand(_ => OpenSettingsDialog()); }
        }

        //Close Drawer Host
        public ICommand CloseDrawerHostCommand
        {
            get { return new RelayCommand(_ => CloseDrawerHost()); }
        }

        #endregion

        #endregion

        #region Fields

        /// <summary>
        /// Backing fields for the bindable properties above. _moduleTypes has no initialiser and is
        /// assigned by the constructor.
        /// </summary>
        private string _selectedElementName = "None";
        private Path _selectedPath;
        private PathTypeViewModel selectedInstancePathType;
        private PathJustification selectedPathJustification;
        private SpaceSurface _selectedSpaceSurface;
        private ObservableCollection<ModuleTypeViewModel> _moduleTypes;
        private PathTypeViewModel _selectedPerimeterPathTypeVM;
        private PathTypeViewModel _selectedUserDrawnPathTypeVM;
        private PathJustification _selectedUserDrawnPathJustification;
        private PathTypeViewModel _selectedInnerArrayPathTypeVM;
        private PathTypeViewModel _innerArrayTerminatingPathTypeVM;
        private bool _regenInProgress;
        private bool _drawInProgress;
        private bool _bakePerimeterModuleWalls;
        private bool _uiIsEditModeOn;

        #endregion

        /// <summary>
        /// Order matters: Instance is set first, the module and path type editors are then built
        /// from the settings, and the timers are wired last. Because the timers are static, each
        /// constructed instance adds its own handlers, which stay attached until Dispose removes
        /// them.
        /// </summary>
        public LayoutGdControlViewModel(LayoutGenSettings layoutGenSettings)
        {
            Instance = this;
            // Each module editor is given RemoveModule_OnClick so it can ask for its own removal.
            ModuleTypeViewModels = new ObservableCollection<ModuleTypeViewModel>(
                layoutGenSettings.ModuleTypes.Select(m => new ModuleTypeViewModel(m, RemoveModule_OnClick)));

            CreateDefaultSelectedPathTypeViewModels(layoutGenSettings);

            updateDelayTimer.Elapsed += UpdateDelayTimer_Elapsed;
            lastUpdateDelayTimer.Elapsed += FinalUpdateDelayTimer_Elapsed;
            // Starts the first 40 ms tick that opens the update gate; until it fires, RunUpdate
            // only arms the trailing timer.
            updateDelayTimer.Start();
        }

        /// <summary>
        /// Wraps the three default path types from the settings and gives each layer a
        /// PathLayerTypeViewModel linked back to its parent. It adds them in the order inner,
        /// perimeter, user-drawn, then selects each one for its role and sets the user-drawn
        /// justification to Left.
        /// </summary>
        private void CreateDefaultSelectedPathTypeViewModels(LayoutGenSettings layoutGenSettings)
        {
            var innerPathType = new PathTypeViewModel(layoutGenSettings.DefaultInnerArrayPathType);
            foreach (var layer in innerPathType.PathType.Layers)
                innerPathType.LayerViewModels.Add(new PathLayerTypeViewModel(layer, innerPathType));

            var perimPathType = new PathTypeViewModel(layoutGenSettings.DefaultPerimeterPathType);
            foreach (var layer in perimPathType.PathType.Layers)
                perimPathType.LayerViewModels.Add(new PathLayerTypeViewModel(layer, perimPathType));

            var userPathType = new PathTypeViewModel(layoutGenSettings.DefaultUserDrawnPathType);
            foreach (var layer in userPathType.PathType.Layers)
                userPathType.LayerViewModels.Add(new PathLayerTypeViewModel(layer, userPathType));

            PathTypeViewModels.Add(innerPathType);
            PathTypeViewModels.Add(perimPathType);
            PathTypeViewModels.Add(userPathType);
            SelectedInnerArrayPathTypeVM = innerPathType;
            SelectedPerimeterPathTypeVM = perimPathType;
            SelectedUserDrawnPathTypeVM = userPathType;
            SelectedUserDrawnPathJustification = PathJustification.Left;
        }

        #region Selection and Edit Mode

        /// <summary>
        /// Allows user to pick a Revit element interactively to act as the space surface.
        /// </summary>
        private void SelectRevitElement_OnClick()
        {
            // Lets the user pick a room or filled region in Revit, makes it the active surface and
            // activates its cached drawing; a new drawing is queued when none exists.
            // MorphisException is only written to debug output, while any other exception is also
            // reported to analytics. The same catch pattern is used by the other handlers.
            try
            {
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Select Revit Element",
                    "Select Revit element using the cursor and make it active", true);

                var selectedSurface = RevitSelectionUtilities.GetSpaceSurfaceFromRoomOrFilledRegion(
                    RevitState.UiApplication.ActiveUIDocument);

                // The selection helper returned nothing, so the current surface and label are
                // kept.
                if (selectedSurface == null) return;

                SelectedElementName = selectedSurface.RevitInputElementName;
                SelectedSpaceSurface = selectedSurface;
                var designData = DrawLayoutCache.Instance.GetDrawCacheFromSpaceSurface(selectedSurface);
                // Assigned even when null, so a surface with no cached drawing leaves no active
                // drawing until DrawNewSolution_OnClick's queued action builds one.
                DrawLayoutCache.Instance.ActiveDrawing = designData;

                if (designData == null)
                    DrawNewSolution_OnClick();
            }
            catch (MorphisException mx)
            {
                Debug.WriteLine(mx.Message);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Select Revit Element - ERROR",
                    "Error: " + ex.Message, false);
            }
        }

        /// <summary>
        /// Sets the drawing edit mode to on or off.
        /// </summary>
        private void EditMode_OnClick()
        {
            // Toggles the active drawing's isInEditMode flag and brings the jig, the drawing
            // server flag, the UI flag and the drawer in line with the new state; the active view
            // is refreshed in both directions.
            try
            {
                if (DrawLayoutCache.Instance.ActiveDrawing == null) return;

                DrawLayoutCache.Instance.ActiveDrawing.isInEditMode =
                    !DrawLayoutCache.Instance.ActiveDrawing.isInEditMode;

                if (!DrawLayoutCache.Instance.ActiveDrawing.isInEditMode)
                {
                    // Leaving edit mode: stop the jig, drop highlight solids, clear the selected
                    // path and close the properties drawer.
                    DrawLayoutCache.Instance.ActiveDrawing.PauseJig();
                    DrawLayoutCache.Instance.ActiveDrawing.LayoutDrawingServer.SolidsHighlightsToRender.Clear();
                    DrawLayoutCache.Instance.ActiveDrawing.DrawingServer.IsInEditMode = false;
                    UIIsEditModeOn = false;
                    // The SelectedPath setter keeps the instance type and justification editors
                    // unchanged when it is given null.
                    SelectedPath = null;
                    LayoutGdWindowView.CloseDrawerHost();
                }
                else
                {
                    // Entering edit mode: start the edit jig and open the drawer that shows the
                    // selected path's properties.
                    DrawLayoutCache.Instance.ActiveDrawing.EditJig();
                    DrawLayoutCache.Instance.ActiveDrawing.DrawingServer.IsInEditMode = true;
                    UIIsEditModeOn = true;
                    LayoutGdWindowView.OpenDrawerHost(this, Helpers.HostDataTemplate.SelectedPathProperties);
                }
                DrawLayoutCache.Instance.ActiveDrawing.HostApplication.ActiveUIDocument.RefreshActiveView();
            }
            catch (MorphisException mx)
            {
                Debug.WriteLine(mx.Message);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Toggle Edit Mode - ERROR",
                    "Error: " + ex.Message, false);
            }
        }

        #endregion

        #region Module Type Changes

        /// <summary>
        /// Adds a default module type to the module type collection.
        /// </summary>
        private void AddModule_OnClick()
        {
            // Appends a new module type to the editors and persists all module types to the
            // settings; it does not redraw.
            try
            {
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Add Module - Start",
                    "Add Modules to the design", true);

                // A fresh type with the name "New Module", the value 10, and a random light colour
                // with alpha 150 of 255.
                var createModuleType = new ModuleTypeViewModel(
                    new ModuleType("New Module", 10, GenerateRandomMuteColor(150)),
                    RemoveModule_OnClick);

                ModuleTypeViewModels.Add(createModuleType);
                RevitState.LayoutGenSettings.UpdateSettingsFromViewModels(ModuleTypeViewModels);
            }
            catch (MorphisException mx)
            {
                Debug.WriteLine(mx.Message);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Add Module - ERROR",
                    "Error: " + ex.Message, false);
            }
        }

        /// <summary>
        /// Removes a module type from the module type collection.
        /// </summary>
        private void RemoveModule_OnClick(object o)
        {
            // Removes a module type and strips it from every path layer that lists it, then
            // persists, closes the dialog and redraws through the throttle.
            try
            {
                var vm = o as ModuleTypeViewModel;
                if (vm == null) return;
                // At least one module type must remain; with only one left the call returns
                // silently, with no message.
                if (ModuleTypeViewModels.Count <= 1) return;
                ModuleTypeViewModels.Remove(vm);

                // remove module from path layers
                foreach (var typeVM in PathTypeViewModels)
                {
                    // get layers that contain module
                    var layers = typeVM.LayerViewModels.Where(x =>
                        x.PathLayerType.ModuleTypes.Any(m => m.Id == vm.ModuleType.Id)).ToList();

                    //remove modules in those layers
                    if (layers.Any())
                    {
                        foreach (var l in layers)
                            l.PathLayerType.ModuleTypes.Remove(vm.ModuleType);
                    }
                }

                // Settings are persisted only after the layers are cleaned, so the saved state no
                // longer refers to the removed type.
                RevitState.LayoutGenSettings.UpdateSettingsFromViewModels(ModuleTypeViewModels);
                LayoutGdWindowView.CloseDialogHost();
                RunUpdate();
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Remove Module - Done",
                    "Remove Modules from the design", true);
            }
            catch (MorphisException mx)
            {
                Debug.WriteLine(mx.Message);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Remove Module - ERROR",
                    "Error: " + ex.Message, false);
            }
        }

        #endregion

        #region Path Type changes

        /// <summary>
        /// Adds a default path type to the path type collection.
        /// </summary>
        private void AddPathType_OnClick()
        {
            // Builds a path type named "New Path" with one default-width layer, wires a layer view
            // model to the new type view model, adds it and persists; it is not selected for any
            // role.
            try
            {
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Add Path Type - Start",
                    "Add Path Type to the design", true);
                var pathType = new PathType("New Path");
                var pathLayerType = new PathLayerType("New Layer", pathType, PathLayerType.DefaultWidth);
                pathType.Layers.Add(pathLayerType);

                var pathTypeVM = new PathTypeViewModel(pathType);
                pathTypeVM.LayerViewModels.Add(new PathLayerTypeViewModel(pathLayerType, pathTypeVM));
                PathTypeViewModels.Add(pathTypeVM);

                RevitState.LayoutGenSettings.UpdateSettingsFromViewModels(PathTypeViewModels);
            }
            catch (MorphisException mx)
            {
                Debug.WriteLine(mx.Message);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Add Path Type - ERROR",
                    "Error: " + ex.Message, false);
            }
        }

        /// <summary>
        /// Removes a path type from the path type collection.
        /// </summary>
        private void RemovePathType_OnClick(object o)
        {
            // Deletes a path type unless it is the last one. Selections that pointed at it are
            // moved first, then it is removed. Settings are persisted in both branches.
            try
            {
                var pathTypeVM = o as PathTypeViewModel;
                if (pathTypeVM == null) return;

                // More than one type guarantees that ReassignDeletedPathTypeSelection's First(p !=
                // pathTypeVM) fallback finds an element; with a single type it would throw.
                if (PathTypeViewModels.Count > 1)
                {
                    ReassignDeletedPathTypeSelection(pathTypeVM);
                    PathTypeViewModels.Remove(pathTypeVM);
                }
                else
                {
                    RalveZo.Revit.UI.UIUtil.ShowRevitDialogMessage("Path Types", "Path type cannot be deleted. There must always be at least one path type.");
                }

                RevitState.LayoutGenSettings.UpdateSettingsFromViewModels(PathTypeViewModels);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Remove Path Type - Done",
                    "Add Path Type to the design", true);
            }
            catch (MorphisException mx)
            {
                Debug.WriteLine(mx.Message);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Remove Path Type - ERROR",
                    "Error: " + ex.Message, false);
            }
        }

        /// <summary>
        /// If a path type gets deleted, this will check all user-selections of the current path types (inner, perim, and
        /// user drawn) to see if they are currently assigned to the recently deleted path type. If so, it will attempt to find
        /// a path type that has valid layers and assign the path type selection accordingly so that the solution will be valid.
        /// </summary>
        /// <param name="pathTypeVM"></param>
        private void ReassignDeletedPathTypeSelection(PathTypeViewModel pathTypeVM)
        {
            // for now only run for inner array type, perim type, and user draw type.

            // if selected path type in group is the path type
            if (pathTypeVM == SelectedInnerArrayPathTypeVM)
            {
                // get path type that has at least one layer with at least one module
                var replacementPathType = PathTypeViewModels.FirstOrDefault(
                    p => p != pathTypeVM && p.LayerViewModels.Count > 0 &&  
                    p.LayerViewModels.Any(l => l.PathLayerType.ModuleTypes.Any()))
                    ?? PathTypeViewModels.First(p => p != pathTypeVM);
                // Inner array replacement: the first other type with a layer that holds any
                // module, else the first other type. For example, with [A deleted, B without
                // modules, C with a module], C is chosen; if no type has modules, B is chosen.
                // Only the selection changes, and existing paths keep their PathType.
                SelectedInnerArrayPathTypeVM = replacementPathType;
            }
            // The three checks are independent, so a type selected for several roles is replaced
            // in each of them. The user-drawn role prefers a type with exactly one layer and no
            // modules.
            if (pathTypeVM == SelectedUserDrawnPathTypeVM)
            {
                // see if we can find a path type with a single layer and no module types
                var replacementPathType = PathTypeViewModels.FirstOrDefault(
                    p => p != pathTypeVM && p.LayerViewModels.Count == 1 &&
                         !p.LayerViewModels.First().PathLayerType.ModuleTypes.Any())
                    ?? PathTypeViewModels.First(p => p != pathTypeVM);
                SelectedUserDrawnPathTypeVM = replacementPathType;
                // Justification is reset with the user-drawn type so it matches the new type's
                // default.
                SelectedUserDrawnPathJustification = PathJustification.Left;
            }
            // Perimeter replacement uses the same rule as the inner array: prefer a type whose
            // layers carry modules.
            if (pathTypeVM == SelectedPerimeterPathTypeVM)
            {
                // get path type that has at least one layer with at least one module
                var replacementPathType = PathTypeViewModels.FirstOrDefault(
                    p => p != pathTypeVM && p.LayerViewModels.Count > 0 &&
                            p.LayerViewModels.Any(l => l.PathLayerType.ModuleTypes.Any()))
                    ?? PathTypeViewModels.First(p => p != pathTypeVM);
                // Nothing here calls PerimeterPathChange, so perimeter paths keep their PathType
                // until that command runs.
                SelectedPerimeterPathTypeVM = replacementPathType;
            }
        }

        /// <summary>
        /// Adds a default path layer type to the selected path type.
        /// </summary>
        private void AddPathLayerType_OnClick(object o)
        {
            // Adds a default-width layer to both the PathType model and its view model's
            // LayerViewModels, so the two lists stay in the same order; it persists but does not
            // redraw.
            try
            {
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Add Path Layer Type - Start",
                    "Add Path Type to the design", true);
                var vm = o as PathTypeViewModel;
                if (vm == null) return;
                var pathLayerType = new PathLayerType("New Layer", vm.PathType, PathLayerType.DefaultWidth);
                vm.PathType.Layers.Add(pathLayerType);
                vm.LayerViewModels.Add(new PathLayerTypeViewModel(pathLayerType, vm));
                RevitState.LayoutGenSettings.UpdateSettingsFromViewModels(PathTypeViewModels);
            }
            catch (MorphisException mx)
            {
                Debug.WriteLine(mx.Message);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Add Path Layer Type - ERROR",
                    "Error: " + ex.Message, false);
            }
        }

        /// <summary>
        /// Removes a path layer type from the selected path type.
        /// </summary>
        private void RemovePathLayerType_OnClick(object o)
        {
            // Removes the layer from its parent PathType and from the parent view model, keeping
            // both lists in step, then persists and redraws through the throttle. A type can end
            // up with zero layers, which the Count > 0 checks in ReassignDeletedPathTypeSelection
            // allow for.
            try
            {
                var vm = o as PathLayerTypeViewModel;
                if (vm == null) return;
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Remove Path Type - Done",
                    "Add Path Type to the design", true);
                vm.PathLayerType.ParentPathType.Layers.Remove(vm.PathLayerType);
                vm.ParentViewModel.LayerViewModels.Remove(vm);
                RevitState.LayoutGenSettings.UpdateSettingsFromViewModels(PathTypeViewModels);
                RunUpdate();
            }
            catch (MorphisException mx)
            {
                Debug.WriteLine(mx.Message);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Remove Path Type - ERROR",
                    "Error: " + ex.Message, false);
            }
        }

        #endregion

        #region Draw Layout and Paths

        /// <summary>
        /// Starts a new layout for the selected space surface that allows the user to pick points/click
        /// to create a global layout solution.
        /// </summary>
        private void DrawNewSolution_OnClick()
        {
            // Returns at once with no surface selected; otherwise the work is queued to run later
            // on Revit's main thread, so the outer try only covers the enqueue and the inner try
            // covers the drawing.
            try
            {
                if (SelectedSpaceSurface == null) return;

                RevitExecutionQueue.Enqueue(() =>
                {
                    try
                    {
                        RevitState.AppAnalytics.TriggerAnalyticsEvent(
                            "Draw New Layout",
                            "Start the draw layout command",
                            true);

                        var app = RevitState.UiApplication;
                        // SelectedSpaceSurface is read when the queued action runs, not when the
                        // button was clicked.
                        var designData = DrawLayoutCache.Instance.GetDrawCacheFromSpaceSurface(SelectedSpaceSurface);

                        // First draw for this surface: a DrawLayout with its own
                        // LayoutDrawingServer is created and added to the cache.
                        if (designData == null)
                        {
                            designData = new DrawLayout(app, new LayoutDrawingServer(app))
                            {
                                SpaceSurface = SelectedSpaceSurface
                            };
                            DrawLayoutCache.Instance.Append(designData);
                        }

                        // With linked layouts every cached design is regenerated, which includes
                        // the one just appended; otherwise only this design is drawn.
                        if (DisplaySettingsViewModel._linkLayouts)
                            DrawLayoutCache.Instance.UpdateAllChachedDesigns();
                        else
                        {
                            // start the jig
                            designData.DrawJig(false);
                            // The jig is paused straight after it is drawn; DrawPathCommon later
                            // calls ResumeJig on the active drawing.
                            designData.PauseJig();
                            DrawLayout.UpdateUiMetrics(designData.SpaceSurface);
                            designData.HostApplication.ActiveUIDocument.RefreshActiveView();
                        }
                    }
                    catch (MorphisException mx)
                    {
                        Debug.WriteLine(mx.Message);
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.Message);
                        RevitState.AppAnalytics.TriggerAnalyticsEvent("Draw New Layout - ERROR",
                            "Error: " + ex.Message, false);
                    }
                }, ThreadRouter.Main);
            }
            catch (MorphisException mx)
            {
                Debug.WriteLine(mx.Message);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Draw New Layout - ERROR",
                    "Error: " + ex.Message, false);
            }
        }

        /// <summary>
        /// Regenerates the active solution.
        /// </summary>
        private void RegenSolution_OnClick()
        {
            // Regenerates only the active design, with no throttle and regardless of the
            // linked-layouts setting.
            try
            {
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Regen Solution", "Regenerates the solution", true);
                DrawLayoutCache.Instance.UpdateActiveDesign();
            }
            catch (MorphisException mx)
            {
                Debug.WriteLine(mx.Message);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Regen Solution - ERROR",
                    "Error: " + ex.Message, false);
            }
        }

        /// <summary>
        /// Deletes the active solution, or all solutions when layouts are linked.
        /// </summary>
        private void DeleteSolution_OnClick()
        {
            // With linked layouts every cached design is cleared; otherwise only the active one is
            // removed.
            try
            {
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Delete Layout Solution - Start", "Deletes the solution", true);
                if (DisplaySettingsViewModel._linkLayouts)
                    DrawLayoutCache.Instance.ClearAll();
                else
                    DrawLayoutCache.Instance.RemoveActive();
            }
            catch (MorphisException mx)
            {
                Debug.WriteLine(mx.Message);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Delete Layout Solution - ERROR",
                    "Error: " + ex.Message, false);
            }
        }

        /// <summary>
        /// Bake the solution into Revit. This will create family instances and walls that represent the layout.
        /// </summary>
        private void BakeToRevit_OnClick()
        {
            // Needs an active drawing with a surface; the baking itself is queued on Revit's main
            // thread.
            if (DrawLayoutCache.Instance.ActiveDrawing == null ||
                DrawLayoutCache.Instance.ActiveDrawing.SpaceSurface == null) return;

            RevitExecutionQueue.Enqueue(() =>
            {
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Bake To Revit - Start",
                    "Create Revit elements from the schematic solution", true);
                // Live document updates are switched off for the whole bake and switched back on
                // at the end.
                RevitState.LiveChanges = false;

                var doc = RevitState.UiApplication.ActiveUIDocument.Document;
                // The group collects every per-module transaction, and Assimilate at the end
                // merges them into one undo step.
                using (var tg = new TransactionGroup(doc))
                {
                    tg.Start("Bake To Revit");
                    using (var transaction = new Transaction(doc))
                    {
                        try
                        {
                            // The surface's level id is the host level for walls and family
                            // instances.
                            var levelId = new ElementId(DrawLayoutCache.Instance.ActiveDrawing.SpaceSurface.RevitLevelId);
                            // With no valid level id, or an id that is not a Level, nothing is
                            // baked: live updates are turned back on and the empty group is
                            // rolled back.
                            if (levelId == ElementId.InvalidElementId || !(doc.GetElement(levelId) is Level level))
                            {
                                // The early return skips the LiveChanges reset after the group, so
                                // it is restored here instead.
                                RevitState.LiveChanges = true;
                                return;
                            }

                            // Get modules in perimeter paths
                            var modules = DrawLayoutCache.Instance.ActiveDrawing.SpaceSurface
                                .PerimeterPaths.SelectMany(x => x)
                                .SelectMany(p => p.PathLayers.SelectMany(pl => pl.Modules)).ToList();

                            // Enumerate all modules from the drawing and bake to that type
                            modules.AddRange(
                                DrawLayoutCache.Instance.ActiveDrawing.SpaceSurface.SpaceSubSurfaces
                                    .SelectMany(ss => ss.Paths.SelectMany(p => p.PathLayers.SelectMany(pl => pl.Modules))));

                            // Perimeter modules first, then sub-surface modules; null entries are
                            // skipped.
                            foreach (var module in modules)
                            {
                                if (module == null) continue;
                                // create walls around the module if needed
                                if (module.Type.BakeWalls)
                                {
                                    // Wall type is the one picked in the module type's properties,
                                    // else a fixed element id; if that element is not a WallType,
                                    // wallType is null and the Id access throws, so the rest of the
                                    // bake is abandoned.
                                    var wallTypeId = ModuleTypeViewModels.FirstOrDefault(m => m.GetModuleType() == module.Type)?.SelectedWallType?.ElementId ?? 1835;
                                    var wallType = doc.GetElement(new ElementId(wallTypeId)) as WallType;
                                    // Each module with BakeWalls gets its own transaction, so its
                                    // walls are committed before family placement begins.
                                    transaction.Start("Bake Walls");
                                    foreach (var l in module.BoundaryLoop.Segments())
                                    {
                                        // One wall per boundary segment, with height 12.5 in
                                        // Revit's internal length units, offset 0, not flipped,
                                        // and marked structural.
                                        var wall = Wall.Create(doc, l.ToRevitLine(), wallType.Id, levelId, 12.5,
                                            0, false, true);
                                        // Room bounding is turned off so these walls do not split
                                        // rooms.
                                        wall.get_Parameter(BuiltInParameter.WALL_ATTR_ROOM_BOUNDING).Set(0);
                                    }
                                    transaction.Commit();
                                }
                                // look for families
                                var elem = doc.GetElement(module.Type.RevitFamilyType);
                                // Modules whose RevitFamilyType element is missing get no
                                // instance, but any walls already baked stay.
                                if (elem == null) continue;

                                // Placement direction starts as the parent edge's direction and is
                                // rotated by the type's RevitFamilyRotation through Angle2Rads; if
                                // that throws, the unrotated direction is kept.
                                var xyz = module.ParentEdge.Direction();

                                try
                                {
                                    xyz = XYZUtil.RotateUnitVector2D(xyz.ToXYZ(),
                                            RalveZo.Common.Math.Math.Angle2Rads(module.Type.RevitFamilyRotation))
                                        .ToVector3();
                                }
                                catch
                                {
                                    // ignored
                                }

                                // check if family type
                                if (elem is FamilySymbol familySymbol)
                                {
                                    // start transaction
                                    transaction.Start("Bake Revit Families");
                                    // activate family type before bake
                                    if (!familySymbol.IsActive) familySymbol.Activate();

                                    // add family instance
                                    var elemInstance = doc.Create.NewFamilyInstance(
                                        new XYZ(module.CenterPoint.X, module.CenterPoint.Y, 0),
                                        familySymbol,
                                        level,
                                        StructuralType.NonStructural);

                                    // commit transaction
                                    transaction.Commit();

                                    // start transaction
                                    transaction.Start("Rotate Families");

                                    // rotate family instance
                                    elemInstance.RotateFamily(xyz.ToXYZ());

                                    // commit transaction
                                    transaction.Commit();
                                }

                                // check if group type
                                if (elem is GroupType groupType)
                                {
                                    // start transaction
                                    transaction.Start("Bake Revit Groups");

                                    // add group instance
                                    var elemInstance = doc.Create.PlaceGroup(
                                        new XYZ(module.CenterPoint.X, module.CenterPoint.Y, 0),
                                        groupType);

                                    // commit transaction
                                    transaction.Commit();

                                    // start transaction
                                    transaction.Start("Rotate Families");

                                    // rotate group instance
                                    elemInstance.RotateGroup(xyz.ToXYZ());

                                    // commit transaction
                                    transaction.Commit();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Only the transaction open at the moment of failure is rolled back.
                            // Earlier commits stay and are merged by Assimilate, so a failed bake
                            // keeps what was created before the error.
                            Debug.WriteLine("Could Not Create Model Lines in Revit");
                            RevitState.AppAnalytics.TriggerAnalyticsEvent("Bake To Revit - ERROR",
                                "Error: " + ex.Message, false);
                            if (transaction.HasStarted()) transaction.RollBack();
                        }
                    }
                    tg.Assimilate();
                }
                RevitState.LiveChanges = true;
            }, ThreadRouter.Main);
        }
        
        /// <summary>
        /// Creates Revit model lines from the rendered lines of the active drawing.
        /// </summary>
        private void BakeLinesToRevit_OnClick()
        {
            // Writes every line currently rendered by the active drawing as a model line, all in
            // one transaction on Revit's main thread. If there is no active drawing, the loop
            // throws after Start and the catch rolls back.
            RevitExecutionQueue.Enqueue(() =>
            {
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Bake Lines To Revit - Start",
                    "Create Revit Line elements from the schematic solution", true);
                var doc = RevitState.UiApplication.ActiveUIDocument.Document;
                using (var transaction = new Transaction(doc))
                {
                    try
                    {
                        transaction.Start("Bake Lines");
                        foreach (var drawLine in DrawLayoutCache.Instance.ActiveDrawing.LayoutDrawingServer.LinesToRender)
                        {
                            // Each rendered line is converted to a Revit line, and its two end
                            // points are passed to CreateModelLine.
                            var line = drawLine.Line.ToRevitLine();
                            JtVisualDebugger.CreateModelLine(doc, line.GetEndPoint(0), line.GetEndPoint(1));
                        }
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine("Could Not Create Model Lines in Revit");
                        RevitState.AppAnalytics.TriggerAnalyticsEvent("Bake Lines To Revit - ERROR",
                            "Error: " + ex.Message, false);
                        if (transaction.HasStarted()) transaction.RollBack();
                    }
                }
            }, ThreadRouter.Main);
        }

        /// <summary>
        /// Toggles the array orientation selection jig on or off.
        /// </summary>
        public static void SelectArrayOrientation_OnClick()
        {
            // Static toggle driven by MorphisState. From Idle it switches to
            // SelectingArrayOrientation and draws the orientation jig. From any other state it
            // returns to Idle, pauses the jig, clears highlights and redraws through the throttle.
            try
            {
                RevitState.AppAnalytics.TriggerAnalyticsEvent(
                    "Select Array Orientation - Clicked", "", true);

                if (DrawLayoutCache.Instance.ActiveDrawing == null) return;
                if (MorphisState.Current == AppState.Idle)
                {
                    // If the state change is refused, nothing is drawn and the view is not
                    // refreshed.
                    if (!MorphisState.Change(AppState.SelectingArrayOrientation)) return;
                    DrawLayoutCache.Instance.ActiveDrawing.DrawArrayOrientationSelectionJig();
                }
                else
                {
                    // A refused change back to Idle is thrown, and both catch blocks then force
                    // Idle again.
                    if (!MorphisState.Change(AppState.Idle))
                        throw new MorphisException(
                            "Could not change state from 'Select Array Orientation' back to 'Idle'.");

                    DrawLayoutCache.Instance.ActiveDrawing.PauseJig();
                    DrawLayoutCache.Instance.ActiveDrawing.LayoutDrawingServer.SolidsHighlightsToRender.Clear();
                    RunUpdate();
                }

                DrawLayoutCache.Instance.ActiveDrawing.HostApplication.ActiveUIDocument.RefreshActiveView();
            }
            catch (MorphisException mx)
            {
                Debug.WriteLine(mx.Message);
                MorphisState.Change(AppState.Idle);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Select Array Orientation - Error",
                    "Error: " + ex.Message, false);
                MorphisState.Change(AppState.Idle);
            }
        }

        /// <summary>
        /// Lets the user draw a new path in the layout.
        /// </summary>
        private void DrawPath_OnClick()
        {
            // Edit mode is left first by toggling through EditMode_OnClick, which relies on
            // DrawingServer.IsInEditMode agreeing with the drawing's isInEditMode. The path is
            // then drawn as separate segments (DrawConnectedPath false).
            try
            {
                if (DrawLayoutCache.Instance.ActiveDrawing == null) return;
                if (DrawLayoutCache.Instance.ActiveDrawing.DrawingServer.IsInEditMode) EditMode_OnClick();
                DrawConnectedPath = false;
                LayoutGdWindowView.OpenDrawerHost(this, Helpers.HostDataTemplate.NewPath);
                DrawPathCommon();
            }
            catch (MorphisException mx)
            {
                Debug.WriteLine(mx.Message);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Draw Path - ERROR",
                    "Error: " + ex.Message, false);
            }
        }

        /// <summary>
        /// Lets the user draw a new connected path in the layout.
        /// </summary>
        private void DrawPolyPath_OnClick()
        {
            // Same sequence as DrawPath_OnClick, but with DrawConnectedPath set to true for a
            // connected path.
            try
            {
                if (DrawLayoutCache.Instance.ActiveDrawing == null) return;
                if (DrawLayoutCache.Instance.ActiveDrawing.DrawingServer.IsInEditMode) EditMode_OnClick();
                DrawConnectedPath = true;
                LayoutGdWindowView.OpenDrawerHost(this, Helpers.HostDataTemplate.NewPath);
                DrawPathCommon();
            }
            catch (MorphisException mx)
            {
                Debug.WriteLine(mx.Message);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Draw Poly Path - ERROR",
                    "Error: " + ex.Message, false);
            }
        }

        /// <summary>
        /// Picks a Revit element that has linear geometry information.
        /// </summary>
        private void PickPath_OnClick()
        {
            // The guard, the edit mode exit and the drawer run at once, while the pick runs later
            // on Revit's main thread. Cancelling PickObject raises an exception, which is caught
            // and reported as an error.
            if (DrawLayoutCache.Instance.ActiveDrawing == null) return;
            if (DrawLayoutCache.Instance.ActiveDrawing.DrawingServer.IsInEditMode) EditMode_OnClick();
            LayoutGdWindowView.OpenDrawerHost(this, Helpers.HostDataTemplate.NewPath);

            // account for revit executable state
            RevitExecutionQueue.Enqueue(() =>
            {
                try
                {
                    var uiDoc = RevitState.UiApplication.ActiveUIDocument;
                    var sel = uiDoc.Selection;
                    var reference = sel.PickObject(ObjectType.Element);
                    if (reference == null) return;

                    // get line element
                    Curve crv = null;
                    var pickedElement = uiDoc.Document.GetElement(reference.ElementId);
                    // Only model lines and detail lines supply a curve; any other picked element
                    // ends the call silently.
                    if (pickedElement is ModelLine modelLine)
                    {
                        crv = modelLine.GetCurve();
                    }
                    else if (pickedElement is DetailLine detailLine)
                    {
                        crv = detailLine.GetCurve();
                    }

                    if (crv == null) return;


                    // check if this detail line has already been selected
                    if (DrawLayoutCache.Instance.ActiveDrawing
                        .LayoutDrawingServer.ClickedPathPointsList.Any(x =>
                            x.PickedLineElementId == reference.ElementId)) return;

                    // get z value of parent space level
                    var z = (uiDoc.Document.GetElement(
                        DrawLayoutCache.Instance.ActiveDrawing.SpaceSurface.RevitLevelId) as Level).Elevation;

                    // create ClickedPathPoints data object
                    var start = crv.GetEndPoint(0);
                    var end = crv.GetEndPoint(1);
                    // Stored as UserDrawnLinked with the element id, which the duplicate check
                    // above relies on; it uses the current user-drawn path type.
                    var dataObj = new ClickedPathPoints(
                        new List<Vector3> { new Vector3(start.X, start.Y, z), new Vector3(end.X, end.Y, z) },
                        SelectedUserDrawnPathTypeVM.PathType,
                        PathUsage.UserDrawnLinked,
                        reference.ElementId);

                    // add this data object to the clicked path points
                    DrawLayoutCache.Instance.ActiveDrawing.LayoutDrawingServer.ClickedPathPointsList.Add(dataObj);

                    // update design
                    DrawLayoutCache.Instance.UpdateActiveDesign();
                }
                catch (MorphisException mx)
                {
                    Debug.WriteLine("Pick Path - Error: " + mx.Message);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("Pick Path - Error: " + ex.Message);
                    RevitState.AppAnalytics.TriggerAnalyticsEvent("Pick Path - ERROR",
                        "Error: " + ex.Message, false);
                }
            }, ThreadRouter.Main);
        }

        /// <summary>
        /// Writes the selected perimeter path type onto every perimeter path, then redraws through
        /// the throttle. It reads SelectedPerimeterPathTypeVM without a null check.
        /// </summary>
        public void PerimeterPathChange()
        {
            // With linked layouts the perimeter type is applied to every cached design, otherwise
            // only to the active one, if there is one yet.
            if (DisplaySettingsViewModel._linkLayouts)
            {
                foreach (var design in DrawLayoutCache.Instance)
                {
                    foreach (var paths in design.SpaceSurface.PerimeterPaths)
                        foreach (var path in paths)
                            path.PathType = SelectedPerimeterPathTypeVM.PathType;
                }
            }
            else if (DrawLayoutCache.Instance.ActiveDrawing != null)
            {
                foreach (var paths in DrawLayoutCache.Instance.ActiveDrawing.SpaceSurface.PerimeterPaths)
                    foreach (var path in paths)
                        path.PathType = SelectedPerimeterPathTypeVM.PathType;
            }

            RunUpdate();
        }

        /// <summary>
        /// Prepares the active drawing for a new user-drawn path: it unpauses drawing, flags the
        /// drawing as in progress, appends an empty ClickedPathPoints entry, resumes the jig and
        /// updates the design at once.
        /// </summary>
        public void DrawPathCommon()
        {
            if (DrawLayoutCache.Instance.ActiveDrawing == null) return;
            DrawLayoutCache.Instance.ActiveDrawing.drawIsPaused = false;
            DrawInProgress = true;

            // get clicked points
            var pathDataList = DrawLayoutCache.Instance.ActiveDrawing.LayoutDrawingServer.ClickedPathPointsList;
            // A trailing empty entry from an abandoned draw is dropped so they do not build up,
            // unless it is the only entry. For example, [A, empty] becomes [A, new], while a lone
            // [empty] becomes [empty, new].
            if (pathDataList.Count > 1 && !pathDataList.Last().ClickedPoints.Any())
                pathDataList.RemoveAt(pathDataList.Count - 1);


            // New entries take the current user-drawn type, the UserDrawn usage and no Revit
            // element id.
            pathDataList.Add(new ClickedPathPoints(new List<Vector3>(),
                SelectedUserDrawnPathTypeVM.PathType, PathUsage.UserDrawn, null));

            DrawLayoutCache.Instance.ActiveDrawing.ResumeJig();
            DrawLayoutCache.Instance.UpdateActiveDesign();
        }

        /// <summary>
        /// Each channel is drawn from 100 to 254, since Next's upper bound is exclusive, so colours
        /// are never dark. The alpha is the given value cast to a byte.
        /// </summary>
        public static System.Windows.Media.Color GenerateRandomMuteColor(uint transparency)
        {
            var rand = new Random();
            var red = (byte)rand.Next(100, 255);
            var green = (byte)rand.Next(100, 255);
            var blue = (byte)rand.Next(100, 255);

            return System.Windows.Media.Color.FromArgb((byte)transparency, red, green, blue);
        }

        /// <summary>
        /// Runs on a timer thread. It opens the update gate and stops the timer, so each Start
        /// gives exactly one tick.
        /// </summary>
        private void UpdateDelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            updateAllowed = true;
            updateDelayTimer.Stop();
        }

        /// <summary>
        /// Trailing update: the RunUpdate is queued onto Revit's main thread. Example: an update at
        /// t0 closes the gate until t0+40, a blocked call at t0+10 arms this timer, and at t0+260
        /// the queued RunUpdate finds the gate open and runs.
        /// </summary>
        private void FinalUpdateDelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lastUpdateDelayTimer.Stop();

            RevitExecutionQueue.Enqueue(RunUpdate, ThreadRouter.Main);
        }

        /// <summary>
        /// Unsubscribes both handlers so the static timers stop calling into this instance. The
        /// timers are shared and stay usable, so a window opened later starts them again.
        /// </summary>
        public override void Dispose()
        {
            updateDelayTimer.Elapsed -= UpdateDelayTimer_Elapsed;
            lastUpdateDelayTimer.Elapsed -= FinalUpdateDelayTimer_Elapsed;
        }

        #endregion

        #region UI Helpers

        /// <summary>
        /// The command parameter must be the window. Sign-out is started without awaiting it, so
        /// the window closes straight away.
        /// </summary>
        private void LogoutUser(object obj)
        {
            try
            {
                var window = obj as Window;
                if (window == null) return;
                Firebase.Auth.UI.FirebaseUI.Instance.Client.SignOutAsync();
                window.Close();
            }
            catch (MorphisException mx)
            {
                Debug.WriteLine(mx.Message);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Log Out User - ERROR",
                    "Error: " + ex.Message, false);
            }
        }

        /// <summary>
        /// Called by model modification buttons to update the layout. Updates run at most every 40ms;
        /// a blocked update is queued again once the user stops making changes.
        /// </summary>
        public static void RunUpdate()
        {
            // Blocked calls restart the one-shot timer, so a burst of calls yields one trailing
            // update 250 ms after the last blocked call.
            if (!updateAllowed)
            {
                lastUpdateDelayTimer.Stop();
                lastUpdateDelayTimer.AutoReset = false;
                lastUpdateDelayTimer.Start();
                return;
            }

            try
            {
                // With linked layouts every cached design is regenerated; otherwise only the
                // active one is.
                if (DisplaySettingsViewModel._linkLayouts)
                    DrawLayoutCache.Instance.UpdateAllChachedDesigns();
                else
                    DrawLayoutCache.Instance.UpdateActiveDesign();

                // The gate closes only after a successful update; if the update throws,
                // updateAllowed stays true and the next call runs at once.
                updateAllowed = false;
                updateDelayTimer.Start();
            }
            catch (MorphisException mx)
            {
                Debug.WriteLine(mx.Message);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Run Update - ERROR",
                    "Error: " + ex.Message, false);
            }
        }

        /// <summary>
        /// Same regeneration as RunUpdate but with no throttle and no timer changes; the
        /// selected-path setters use it so a single edit shows at once.
        /// </summary>
        public static void RunUpdateSingle()
        {
            try
            {
                if (DisplaySettingsViewModel._linkLayouts)
                    DrawLayoutCache.Instance.UpdateAllChachedDesigns();
                else
                    DrawLayoutCache.Instance.UpdateActiveDesign();
            }
            catch (MorphisException mx)
            {
                Debug.WriteLine(mx.Message);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Run Update - ERROR",
                    "Error: " + ex.Message, false);
            }
        }

        /// <summary>
        /// Deletes a user drawn path and its clicked points from the active drawing.
        /// </summary>
        private void DeletePath_OnClick(object o)
        {
            // Deletes a user path by finding its clicked-points entry and removing it, together
            // with the path, then redraws through the throttle.
            try
            {
                var path = o as Path;
                // Default and AreaArray paths are generated, not user-drawn, so they cannot be
                // deleted here.
                if (path == null || path.PathUsage == PathUsage.Default ||
                    path.PathUsage == PathUsage.AreaArray)
                    return;

                // Empty entries are filtered first because First and Last throw on them. An entry
                // matches when its end points equal the line's ends in either direction:
                // [(0,0),(5,0),(5,5)] matches a line from (5,5) to (0,0). SingleOrDefault throws
                // if two entries match, and the catch then logs it.
                var item = DrawLayoutCache.Instance.ActiveDrawing.LayoutDrawingServer.ClickedPathPointsList
                    .Where(x => x.ClickedPoints.Any())
                    .SingleOrDefault(c => (c.ClickedPoints.Last().Equals(path.Line.Start) && c.ClickedPoints.First().Equals(path.Line.End)) ||
                        (c.ClickedPoints.First().Equals(path.Line.Start) && c.ClickedPoints.Last().Equals(path.Line.End)));

                // No matching entry leaves both lists untouched.
                if (item == null) return;
                DrawLayoutCache.Instance.ActiveDrawing.LayoutDrawingServer.ClickedPathPointsList.Remove(item);
                // Both lists must lose the path, or it would be drawn again on the next update.
                DrawLayoutCache.Instance.ActiveDrawing.SpaceSurface.UserDrawnPaths.Remove(path);

                RunUpdate();
            }
            catch (MorphisException mx)
            {
                Debug.WriteLine(mx.Message);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Delete Path - Error",
                    "Error: " + ex.Message, false);
            }
        }

        /// <summary>
        /// Opens the settings template in the window's dialog host with this object as its data.
        /// </summary>
        public void OpenSettingsDialog()
        {
            try
            {
                LayoutGdWindowView.OpenDialogHost(this, Helpers.HostDataTemplate.Settings);
            }
            catch (MorphisException mx)
            {
                Debug.WriteLine(mx.Message);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Open Settings Dialog - ERROR",
                    "Error: " + ex.Message, false);
            }
        }

        /// <summary>
        /// Closes the side drawer; it is bound through CloseDrawerHostCommand.
        /// </summary>
        public void CloseDrawerHost()
        {
            try
            {
                LayoutGdWindowView.CloseDrawerHost();
            }
            catch (MorphisException mx)
            {
                Debug.WriteLine(mx.Message);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                RevitState.AppAnalytics.TriggerAnalyticsEvent("Close Drawer Host- ERROR",
                    "Error: " + ex.Message, false);
            }
        }

        #endregion

    }
}
