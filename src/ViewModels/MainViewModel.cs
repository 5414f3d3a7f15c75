/*
 * Main-window view model that owns the loaded configuration model and switches the program between
 * an edit mode and a working mode. Assigning Model rebuilds the child view models (preview,
 * animators, view plug-ins, tabs) in a fixed order, because later ones receive the earlier ones.
 * Start sets up special buttons, shortcuts, GPI events, players and the FIFO pool, then moves
 * every animator and tab into working mode; Stop undoes this. Most configuration commands are
 * enabled only while stopped, and Take, Abort and Stop are enabled only while started. The unsaved
 * flag is shown in the window title, and window geometry is kept in the current user's registry
 * between runs.
 */
using Catel;
using Catel.Data;
using Catel.MVVM;
using Catel.Services;
using Microsoft.Win32;
using BraleLin.GPIEvents.Implementations;
using BraleLin.GPIEvents.Interfaces;
using BraleLin.Helpers;
using BraleLin.Models;
using BraleLin.ShortCuts.Implementations;
using BraleLin.ShortCuts.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using TitlePluginsInterfaces;

namespace BraleLin.ViewModels
{
    /// <summary>
    /// Property changes raised by AnimatorViewModel instances are passed to
    /// OnViewModelPropertyChanged below, which re-queries every command, so Take, Abort and Stop
    /// buttons follow the animators' state.
    /// </summary>
    [InterestedIn(typeof(AnimatorViewModel))]
    internal class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field that is written only through the Model setter, so the child view models
        /// and the title are rebuilt whenever it changes.
        /// </summary>
        MainModel _model;
        IUIVisualizerService _uiVisualizerService;
        IStartUpInfoProvider _startupInfoProvider;
        PlayersBuilder _playersBuilder;
        SLBoardsManager _slBoardsManager;
        FifoPool _fifoPool;
        SLGetVHLInfoNS.SLGetVHLInfo _getVhlInfo;
        IViewModelFactory _vmFactory;
        /// <summary>
        /// Created once and never replaced; the Create* methods clear and refill these same
        /// instances on every rebuild.
        /// </summary>
        ObservableCollection<TabViewModel> _tabs = new ObservableCollection<TabViewModel>();
        ObservableCollection<ViewPluginViewModel> _viewPlugins = new ObservableCollection<ViewPluginViewModel>();
        ObservableCollection<AnimatorViewModel> _animators = new ObservableCollection<AnimatorViewModel>();
        IMessageService _msgService;
        IOpenFileService _openFileService;
        ISaveFileService _saveFileService;
        private GPIEventManager _GPIEventManager;
        private ShortCutManager _shortCutManager;
        private SpecialButtonsProcessor _specBtnProcessor;
        /// <summary>
        /// Null when the preview is switched off; animators and tabs are built from it, so
        /// CreatePreview must run before them.
        /// </summary>
        PreviewViewModel _preview;
        /// <summary>
        /// Written through the Unsaved property so that each change also refreshes the title.
        /// </summary>
        bool _bUnsaved = false;

        /// <summary>
        /// Dialog filter for load and save; the extension below is compared without regard to case
        /// when scanning startup arguments.
        /// </summary>
        static readonly string s_configFileFilter = "BraleLin config|*.SLSportTitleCfg";
        static readonly string s_configFileExt = ".SLSportTitleCfg";
        /// <summary>
        /// Title shapes: the untitled form applies whenever no file name is set, otherwise {0}
        /// becomes the file name without its folder, e.g. an unsaved C:\cfg\match.SLSportTitleCfg
        /// gives the second form ending in match.SLSportTitleCfg*.
        /// </summary>
        static readonly string s_untitledTemplate = "BraleLin - Untitled";
        static readonly string s_unsaveTemplate = "BraleLin - {0}*";
        static readonly string s_saveTemplate = "BraleLin - {0}";

        /// <summary>
        /// Fallback geometry used when a registry value is missing or cannot be parsed; width and
        /// height are also the registered property defaults.
        /// </summary>
        static readonly double s_defaultWidth = 600.0;
        static readonly double s_defaultHeight = 300.0;
        static readonly double s_defaultLeft = 0.0;
        static readonly double s_defaultTop = 0.0;

        /// <summary>
        /// Command-line switch that starts working mode right after construction, like the
        /// run-on-load option.
        /// </summary>
        static readonly string s_connect = "-connect";

        /// <summary>
        /// The setter is private and runs once, in the constructor; a newly loaded file reuses the
        /// same model object and rebuilds explicitly.
        /// </summary>
        public MainModel Model
        {
            get
            {
                return _model;
            }
            private set
            {
                // Assigned before CreateViewModels and SetTitle because both read Model.
                _model = value;
                CreateViewModels();
                SetTitle();
            }
        }
        public IReadOnlyCollection<TabViewModel> Tabs
        {
            get
            {
                return _tabs;
            }
        }

        /// <summary>
        /// Last default-group animator whose button was clicked; kept as object because it is
        /// compared against the click sender.
        /// </summary>
        object _last_active_animator = null;

        public TabViewModel SelectedTab
        {
            get { return GetValue<TabViewModel>(SelectedTabProperty); }
            set { SetValue(SelectedTabProperty, value); }
        }
        /// <summary>
        /// CreateTabs sets this to the first tab, or to null when the configuration has no tabs.
        /// </summary>
        public static readonly PropertyData SelectedTabProperty = RegisterProperty("SelectedTab", typeof(TabViewModel), null);

        /// <summary>
        /// The setter calls SetTitle even when the value does not change.
        /// </summary>
        private bool Unsaved
        {
            get { return _bUnsaved; }
            set {
                _bUnsaved = value;
                SetTitle();
            }
        }

        public bool UseGlobalShortCuts
        {
            get { return GetValue<bool>(UseGlobalShortCutsProperty); }
            set { SetValue(UseGlobalShortCutsProperty, value); }
        }
        /// <summary>
        /// The change callback re-registers shortcuts in the new mode. During Start this property
        /// is set while Started is still false, so the callback only clears the registrations and
        /// Start registers them itself.
        /// </summary>
        public static readonly PropertyData UseGlobalShortCutsProperty = RegisterProperty("UseGlobalShortCuts", typeof(bool), null, (sender, e) => ((MainViewModel)sender).OnUseGlobalShortCutsChanged(), true);
        void OnUseGlobalShortCutsChanged()
        {
            // Clearing first means the manager never holds local and global registrations at the
            // same time.
            DeinitializeShortCuts();
            if (Started)
                InitializeShortCuts();
        }

        public bool Started
        {
            get { return GetValue<bool>(StartedProperty); }
            set { SetValue(StartedProperty, value); }
        }
        /// <summary>
        /// Gates the commands: configuration dialogs need false, while Take, Abort, Stop and the
        /// stop-group commands need true.
        /// </summary>
        public static readonly PropertyData StartedProperty = RegisterProperty("Started", typeof(bool), null);

        /// <summary>
        /// Left, Top, Width and Height are read from the registry in the constructor and written
        /// back when the window closes.
        /// </summary>
        public double Left
        {
            get { return GetValue<double>(LeftProperty); }
            set { SetValue(LeftProperty, value); }
        }
        public static readonly PropertyData LeftProperty = RegisterProperty("Left", typeof(double), null, null, true);

        public double Top
        {
            get { return GetValue<double>(TopProperty); }
            set { SetValue(TopProperty, value); }
        }
        public static readonly PropertyData TopProperty = RegisterProperty("Top", typeof(double), null, null, true);

        public double Width
        {
            get { return GetValue<double>(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }
        public static readonly PropertyData WidthProperty = RegisterProperty("Width", typeof(double), s_defaultWidth, null, true);

        public double Height
        {
            get { return GetValue<double>(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }
        public static readonly PropertyData HeightProperty = RegisterProperty("Height", typeof(double), s_defaultHeight, null, true);
        public Cursor Cursor
        {
            get { return GetValue<Cursor>(CursorProperty); }
            set { SetValue(CursorProperty, value); }
        }
        /// <summary>
        /// Set to the wait cursor for the duration of Start and Stop, and reset to the arrow on
        /// both the success and the failure paths.
        /// </summary>
        public static readonly PropertyData CursorProperty = RegisterProperty("Cursor", typeof(Cursor), Cursors.Arrow, null, true);

        #region Commands
        public Command StartCommand { get; private set; }
        public Command StopCommand { get; private set; }
        public Command ViewPluginsConfigCommand { get; private set; }
        public Command LayoutConfigCommand { get; private set; }
        public Command OptionsConfigCommand { get; private set; }
        public Command TabsConfigCommand { get; private set; }
        public Command SpecialButtonsConfigCommand { get; private set; }
        public Command GridConfigCommand { get; private set; }
        public Command SaveCommand { get; private set; }
        public Command SaveAsCommand { get; private set; }
        public Command LoadCommand { get; private set; }
        public Command NewCommand { get; private set; }
        public Command CloseCommand { get; private set; }
        public Command PreviewConfigCommand { get; private set; }
        public Command TakeCommand { get; private set; }
        public Command AbortAllCommand { get; private set; }
        public Command StopAllCommand { get; private set; }
        public Command StopGroupDefaultCommand { get; private set; }
        public Command StopGroup1Command { get; private set; }
        public Command StopGroup2Command { get; private set; }
        public Command StopGroup3Command { get; private set; }

        /// <summary>
        /// Each stop-group command pair passes one fixed PluginGroup to CanStopGroup and StopGroup;
        /// the StopAll pair further down uses the overloads without a group.
        /// </summary>
        private bool OnStopGroupDefaultCommandCanExecute()
        {
            return CanStopGroup(PluginGroup.DefaultGroup);
        }
        private void OnStopGroupDefaultCommandExecute()
        {
            StopGroup(PluginGroup.DefaultGroup);
        }
        private bool OnStopGroup1CommandCanExecute()
        {
            return CanStopGroup(PluginGroup.Group1);
        }
        private void OnStopGroup1CommandExecute()
        {
            StopGroup(PluginGroup.Group1);
        }
        private bool OnStopGroup2CommandCanExecute()
        {
            return CanStopGroup(PluginGroup.Group2);
        }
        private void OnStopGroup2CommandExecute()
        {
            StopGroup(PluginGroup.Group2);
        }
        private bool OnStopGroup3CommandCanExecute()
        {
            return CanStopGroup(PluginGroup.Group3);
        }
        private void OnStopGroup3CommandExecute()
        {
            StopGroup(PluginGroup.Group3);
        }
        private bool OnStopAllCommandCanExecute()
        {
            return CanStopGroup();
        }
        private void OnStopAllCommandExecute()
        {
            StopGroup();
        }
        /// <summary>
        /// FirstOrDefault(...) != null is true as soon as one animator allows aborting, so one
        /// abortable animator is enough to enable the command.
        /// </summary>
        private bool OnAbortAllCommandCanExecute()
        {
            if (!Started)
                return false;

            return _animators.FirstOrDefault(a => a.AbortAllowed) != null;
        }
        /// <summary>
        /// Abort is called on every animator, not only on those whose AbortAllowed is true.
        /// </summary>
        private void OnAbortAllCommandExecute()
        {
            foreach (AnimatorViewModel animVM in _animators)
            {
                animVM.Abort();
            }
        }
        /// <summary>
        /// Enabled only when started and at least one animator reports TakeAllowed; execution calls
        /// Take on all of them.
        /// </summary>
        private bool OnTakeCommandCanExecute()
        {
            if (!Started)
                return false;
       
            return _animators.FirstOrDefault(a => a.TakeAllowed) != null;
        }
        private void OnTakeCommandExecute()
        {
            foreach (AnimatorViewModel animVM in _animators)
            {
                animVM.Take();
            }
        }
        private bool OnPreviewConfigCommandCanExecute()
        {
            return !Started;
        }
        /// <summary>
        /// Only a confirmed dialog rebuilds the view models, because animators and tabs are created
        /// with the preview; a cancelled or closed dialog (null or false) leaves everything as it
        /// was.
        /// </summary>
        private void OnPreviewConfigCommandExecute()
        {
            bool? dialogRes = _uiVisualizerService.ShowDialog<PreviewConfigViewModel>();
            if (dialogRes.HasValue && dialogRes.Value)
            {
                CreateViewModels();
                Unsaved = true;
            }
        }

        /// <summary>
        /// async void because it is a command handler. CancelViewModelAsync runs the CancelAsync
        /// override below, and the view model is closed without saving only when that returns true.
        /// </summary>
        private async void OnCloseCommandExecute()
        {
            bool bViewModelClosed = await base.CancelViewModelAsync();//might show msg to ask saving convigs
            if (bViewModelClosed)
                await CloseViewModelAsync(false);
        }
        #endregion

        #region "StopXXX" implementations
        /// <summary>
        /// Stops every animator without a group filter; used by StopAll.
        /// </summary>
        private void StopGroup()
        {
            foreach (AnimatorViewModel animVM in _animators)
            {
                animVM.Stop();
            }
        }
        private void StopGroup(PluginGroup group)
        {
            foreach (AnimatorViewModel animVM in _animators)
            {
                animVM.Stop(group);
            }
        }
        /// <summary>
        /// Both overloads return false while stopped, otherwise true if any animator can stop,
        /// either in any group or in the given group.
        /// </summary>
        private bool CanStopGroup()
        {
            if (!Started)
                return false;

            return _animators.FirstOrDefault(a => a.CanStop()) != null;
        }
        private bool CanStopGroup(PluginGroup group)
        {
            if (!Started)
                return false;

            return _animators.FirstOrDefault(a => a.CanStop(group)) != null;
        }
        #endregion

        #region OnClose implementation
        /// <summary>
        /// Working mode is stopped before anything else. With unsaved changes the user is asked:
        /// Yes saves and stays open if the flag is still set afterwards, No closes without saving,
        /// and Cancel keeps the window open. Closing always saves the window position and disposes
        /// the model.
        /// </summary>
        protected override async Task<bool> CancelAsync()//called when trying to exit
        {
            //stop (to let thread exit !)
            if(OnStopCommandCanExecute())
                OnStopCommandExecute();

            // Save is possible exactly when Unsaved is true, so this asks only when there are
            // changes.
            if (OnSaveCommandCanExecute())
            {
                var result = await _msgService.ShowAsync("Do you want to save configuration?", Title, MessageButton.YesNoCancel, MessageImage.Question);
                if (result == MessageResult.Yes)
                {
                    OnSaveCommandExecute();
                    if (Unsaved)
                        return false;//not saved (failed or save-as cancelled): stay open
                }

                // Reached on Yes after a successful save, or on No.
                if (result != MessageResult.Cancel)
                {
                    SavePositions();
                    Model.Dispose();
                    return true;
                }

                return false;
            }

            // Nothing is unsaved, so the window closes without asking.
            SavePositions();
            Model.Dispose();
            return true;
        }

        /// <summary>
        /// Writes under HKCU in the 32-bit registry view; CreateSubKey creates the key if needed.
        /// RegistryKey.SetValue stores a double as a string, which is why LoadPositions parses the
        /// values back with double.TryParse.
        /// </summary>
        private void SavePositions()
        {
            try
            {
                using (var@base = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
                {
                    using (var subkey = @base?.CreateSubKey(MainModel.s_appRegPath))
                    {
                        // If the subkey is null, this throws and the catch below drops the save
                        // without reporting it.
                        subkey.SetValue("Width", this.Width);
                        subkey.SetValue("Height", this.Height);
                        subkey.SetValue("Top", this.Top);
                        subkey.SetValue("Left", this.Left);
                    }
                }
            }
            catch
            {
                //HKCU is not accessible
                //positions won't be saved
            }
        }

        /// <summary>
        /// Each value falls back to its default on its own: if Width reads "812.5" but Height is
        /// missing, then GetValue returns null, ?.ToString() gives null, TryParse fails and Height
        /// becomes 300.
        /// </summary>
        private void LoadPositions()
        {
            try
            {
                using (var @base = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
                {
                    using (var subkey = @base?.OpenSubKey(MainModel.s_appRegPath))
                    {
                        double val;
                        // When the key does not exist, OpenSubKey returns null and this call
                        // throws, so the catch sets all four defaults.
                        if (!double.TryParse(subkey.GetValue("Width")?.ToString(), out val))
                            val = s_defaultWidth;
                        Width = val;
                        if (!double.TryParse(subkey.GetValue("Height")?.ToString(), out val))
                            val = s_defaultHeight;
                        Height = val;
                        if (!double.TryParse(subkey.GetValue("Left")?.ToString(), out val))
                            val = s_defaultLeft;
                        Left = val;
                        if (!double.TryParse(subkey.GetValue("Top")?.ToString(), out val))
                            val = s_defaultTop;
                        Top = val;
                    }
                }
            }
            catch
            {
                // Also reached when HKCU cannot be opened.
                Height = s_defaultHeight;
                Width = s_defaultWidth;
                Left = s_defaultLeft;
                Top = s_defaultTop;
            }
        }

        #endregion

        #region load / save config implementation

        /// <summary>
        /// Leaves working mode first, then empties the model and rebuilds. The cleared
        /// configuration counts as unsaved even though nothing has been edited yet.
        /// </summary>
        private void OnNewCommandExecute()
        {
            if (Started)
                OnStopCommandExecute();

            Model.Clear();
            CreateViewModels();
            Unsaved = true;
        }

        /// <summary>
        /// Errors from the dialog, from Model.Load or from the rebuild are shown in a message box
        /// that is not awaited. Unsaved is cleared only after a successful load.
        /// </summary>
        private void OnLoadCommandExecute()
        {
            try
            {
                _openFileService.Filter = s_configFileFilter;
                if (!string.IsNullOrEmpty(Model.ConfigurationFileName))
                {
                    // Opens the dialog on the current file, with '/' turned into the platform
                    // separator and the folder made absolute.
                    _openFileService.FileName = Model.ConfigurationFileName.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                    _openFileService.InitialDirectory = Path.GetFullPath(Path.GetDirectoryName(Model.ConfigurationFileName));
                }
                // DetermineFile returns false when the user cancels, and then nothing changes and
                // working mode keeps running.
                if (_openFileService.DetermineFile())
                {
                    if (Started)
                        OnStopCommandExecute();

                    // Runs only after Stop, so animators and tabs are back in edit mode before
                    // their models are replaced.
                    Model.Load(_openFileService.FileName);
                    CreateViewModels();
                    Unsaved = false;
                }
            }
            catch (Exception e)
            {
                _msgService.ShowAsync(e.Message, Title, MessageButton.OK, MessageImage.Error);
            }
        }

        /// <summary>
        /// Same dialog prefill as Load. A cancelled dialog or a failed save leaves Unsaved true,
        /// which CancelAsync uses to keep the window open.
        /// </summary>
        private void OnSaveAsCommandExecute()
        {
            try
            {
                _saveFileService.Filter = s_configFileFilter;
                if (!string.IsNullOrEmpty(Model.ConfigurationFileName))
                {
                    _saveFileService.FileName = Model.ConfigurationFileName.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                    _saveFileService.InitialDirectory = Path.GetFullPath(Path.GetDirectoryName(Model.ConfigurationFileName));
                }
                if (_saveFileService.DetermineFile())
                {
                    Model.Save(_saveFileService.FileName);
                    Unsaved = false;
                }
            }
            catch (Exception e)
            {
                _msgService.ShowAsync(e.Message, Title, MessageButton.OK, MessageImage.Error);
            }
        }

        /// <summary>
        /// Also serves as CancelAsync's test for whether to ask about saving.
        /// </summary>
        private bool OnSaveCommandCanExecute()
        {
            return Unsaved;
        }
        /// <summary>
        /// Saves to the current file when the model has a name, otherwise falls through to Save As.
        /// </summary>
        private void OnSaveCommandExecute()
        {
            try
            {
                if (!string.IsNullOrEmpty(Model.ConfigurationFileName))
                {
                    Model.Save(Model.ConfigurationFileName);
                    Unsaved = false;
                }
                else
                {
                    // Save As catches and reports its own exceptions; the catch below covers
                    // saving to a known file.
                    OnSaveAsCommandExecute();
                }
            }
            catch (Exception e)
            {
                _msgService.ShowAsync(e.Message, Title, MessageButton.OK, MessageImage.Error);
            }
        }
        #endregion

        #region Start/Stop implementation
        private bool OnStartCommandCanExecute()
        {
            return !Started;
        }

        /// <summary>
        /// Setup order matters: players must be initialized before the FIFO pool because they
        /// provide the frame rate it needs, and Started becomes true only after every step has
        /// succeeded, so any exception leaves Started false and the catch tears down what was
        /// already set up.
        /// </summary>
        private void OnStartCommandExecute()
        {
            if (Started)
                return;//should never happen the button is disabled

            var board = Model.OptionsModel.BoardModel;
            // On a failed device check nothing has been initialized yet; the error text is filled
            // with the target name and the method returns while still in edit mode.
            if (!_slBoardsManager.CheckDeviceSecurity(board.BoardType, board.TitleTargetName))
            {
                _msgService.ShowAsync(string.Format(StringResources.Error_NoRegistration, board.TitleTargetName), Title, MessageButton.OK, MessageImage.Error);
                return;
            }

            try
            {
                Cursor = Cursors.Wait;

                // Copies the stored option into the live property; the change callback runs while
                // Started is false and only clears existing registrations.
                UseGlobalShortCuts = Model.OptionsModel.UseGlobalShortcuts;

                InitializeSpecialButtons();
                InitializeShortCuts();
                InitializeGPIEvents();

                // frameRate is produced here and passed straight to the FIFO pool on the next
                // line.
                _playersBuilder.Initialize(Model.OptionsModel.BoardModel.BoardType, Model.OptionsModel.BoardModel.TitleTargetName, Model.OptionsModel.AbortFadeTimeout, out var frameRate);
                _fifoPool.Initialize(Model.OptionsModel.FifoSize, frameRate);

                try
                {
                    // A failure here is not fatal: the field is reset to null and each animator
                    // then receives null.
                    _getVhlInfo = new SLGetVHLInfoNS.SLGetVHLInfo();
                    _getVhlInfo.InitService();
                }
                catch
                {
                    _getVhlInfo = null;
                }

                // Animators go into working mode before tabs.
                foreach (AnimatorViewModel animVM in _animators)
                {
                    animVM.GotoWorkingMode(_getVhlInfo);
                }
                foreach (TabViewModel tabVM in _tabs)
                {
                    tabVM.GotoWorkingMode();
                }
                // Changing this re-enables Take, Abort and Stop and disables the configuration
                // commands through their CanExecute checks.
                Started = true;
                Cursor = Cursors.Arrow;
            }
            catch (Exception e)
            {
                Cursor = Cursors.Arrow;
                // Stop runs right away to undo the steps that succeeded, and again once the error
                // message task has completed.
                _msgService.ShowAsync(e.Message, Title, MessageButton.OK, MessageImage.Error).ContinueWith(res => { OnStopCommandExecute(); });
                OnStopCommandExecute();
            }
        }
        private bool OnStopCommandCanExecute()
        {
            return Started;
        }
        /// <summary>
        /// Does not check Started, so it can also undo a partly finished Start. Animators and tabs
        /// return to edit mode first, then input sources are released, then the FIFO pool and
        /// players, then the optional info service.
        /// </summary>
        private void OnStopCommandExecute()
        {
            Cursor = Cursors.Wait;

            foreach (AnimatorViewModel animVM in _animators)
            {
                animVM.GotoEditMode();
            }

            foreach (TabViewModel tabVM in _tabs)
            {
                tabVM.GotoEditMode();
            }

            // Released in the reverse of the order Start initialized them.
            DeinitializeGPIEvents();
            DeinitializeShortCuts();
            DeinitializeSpecialButtons();

            // The pool is deinitialized before the players, the reverse of the initialization
            // order in Start.
            _fifoPool.Deinitialize();
            _playersBuilder.Deinitialize();
            _getVhlInfo?.ReleaseService();
            _getVhlInfo = null;

            Started = false;

            // Forces a blocking collection of all generations after the players and services are
            // released, before the cursor is restored.
            GC.Collect(2, GCCollectionMode.Forced);
            Cursor = Cursors.Arrow;
        }
        #endregion

        #region config dialogs implementation
        private bool OnViewPluginsConfigCommandCanExecute()
        {
            return !Started;
        }
        /// <summary>
        /// The view models are rebuilt whatever the dialog result, but only a confirmed dialog
        /// marks the configuration unsaved; the Layout and Tabs dialogs below follow the same
        /// pattern.
        /// </summary>
        private void OnViewPluginsConfigCommandExecute()
        {
            bool? dialogRes = _uiVisualizerService.ShowDialog<ViewPluginsConfigViewModel>();
            CreateViewModels();
            if (dialogRes.HasValue && dialogRes.Value)
            {
                Unsaved = true;
            }
        }

        private bool OnLayoutConfigCommandCanExecute()
        {
            return !Started;
        }
        private void OnLayoutConfigCommandExecute()
        {
            bool? dialogRes = _uiVisualizerService.ShowDialog<TitlePluginsConfigViewModel>();
            CreateViewModels();
            if (dialogRes.HasValue && dialogRes.Value)
            {
                Unsaved = true;
            }
        }

        private bool OnOptionsConfigCommandCanExecute()
        {
            return !Started;
        }
        /// <summary>
        /// The dialog edits Model.OptionsModel directly; on OK each animator re-reads its
        /// configuration instead of a full rebuild.
        /// </summary>
        private void OnOptionsConfigCommandExecute()
        {
            bool? dialogRes = _uiVisualizerService.ShowDialog<OptionsViewModel>(Model.OptionsModel);
            if (dialogRes.HasValue && dialogRes.Value)
            {
                foreach (AnimatorViewModel animVM in _animators)
                {
                    animVM.UpdateConfiguration();//refresh launcher
                }
                Unsaved = true;
            }
        }
        private bool OnSpecialButtonsConfigCommandCanExecute()
        {
            return !Started;
        }
        /// <summary>
        /// The Special Buttons and Grid dialogs only set the unsaved flag on OK and do not rebuild
        /// any view model.
        /// </summary>
        private void OnSpecialButtonsConfigCommandExecute()
        {
            bool? dialogRes = _uiVisualizerService.ShowDialog<SpecialButtonsConfigViewModel>();
            if (dialogRes.HasValue && dialogRes.Value)
            {
                Unsaved = true;
            }
        }

        private bool OnTabsConfigCommandCanExecute()
        {
            return !Started;
        }
        private void OnTabsConfigCommandExecute()
        {
            bool? dialogRes = _uiVisualizerService.ShowDialog<TabConfigViewModel>();
            CreateViewModels();
            if (dialogRes.HasValue && dialogRes.Value)
            {
                Unsaved = true;
            }
        }

        private bool OnGridConfigCommandCanExecute()
        {
            return !Started;
        }
        private void OnGridConfigCommandExecute()
        {
            bool? dialogRes = _uiVisualizerService.ShowDialog<GridConfigViewModel>();
            if (dialogRes.HasValue && dialogRes.Value)
            {
                Unsaved = true;
            }
        }
        #endregion

        /// <summary>
        /// Every dependency is checked first and a null throws. Services are stored before Model is
        /// assigned because that assignment builds child view models with _vmFactory and may report
        /// errors through _msgService. Commands are created before startup arguments are processed
        /// because an automatic Start registers them with the special-button processor.
        /// </summary>
        public MainViewModel(MainModel model,
            IUIVisualizerService uiVisualizerService,
            PlayersBuilder playersBuilder,
            FifoPool fifoPool,
            IViewModelFactory vmFactory,
            IMessageService msgService,
            IOpenFileService openFileService,
            ISaveFileService saveFileService,
            IStartUpInfoProvider startupInfoProvider,
            GPIEventManager gpiManager,
            ShortCutManager shortCutManager,
            SpecialButtonsProcessor specBtnProcessor,
            SLBoardsManager slBoardsManager)
        {
            Argument.IsNotNull(() => uiVisualizerService);
            Argument.IsNotNull(() => model);
            Argument.IsNotNull(() => playersBuilder);
            Argument.IsNotNull(() => fifoPool);
            Argument.IsNotNull(()=> vmFactory);
            Argument.IsNotNull(() => msgService);
            Argument.IsNotNull(() => openFileService);
            Argument.IsNotNull(() => saveFileService);
            Argument.IsNotNull(() => startupInfoProvider);
            Argument.IsNotNull(()=> gpiManager);
            Argument.IsNotNull(()=> shortCutManager);
            Argument.IsNotNull(()=> specBtnProcessor);
            Argument.IsNotNull(() => slBoardsManager);

            // Needs only the registry and the geometry properties, so it can run before any
            // service is stored.
            LoadPositions();

            _uiVisualizerService = uiVisualizerService;
            _playersBuilder = playersBuilder;
            _fifoPool = fifoPool;
            _vmFactory = vmFactory;
            _msgService = msgService;
            _openFileService = openFileService;
            _saveFileService = saveFileService;
            _startupInfoProvider = startupInfoProvider;
            _GPIEventManager = gpiManager;
            _shortCutManager = shortCutManager;
            _specBtnProcessor = specBtnProcessor;
            _slBoardsManager = slBoardsManager;

            // Triggers CreateViewModels and SetTitle through the setter.
            Model = model;
            StartCommand = new Command(OnStartCommandExecute, OnStartCommandCanExecute);
            StopCommand = new Command(OnStopCommandExecute, OnStopCommandCanExecute);
            SpecialButtonsConfigCommand = new Command(OnSpecialButtonsConfigCommandExecute, OnSpecialButtonsConfigCommandCanExecute);
            TabsConfigCommand = new Command(OnTabsConfigCommandExecute, OnTabsConfigCommandCanExecute);
            ViewPluginsConfigCommand = new Command(OnViewPluginsConfigCommandExecute, OnViewPluginsConfigCommandCanExecute);
            LayoutConfigCommand = new Command(OnLayoutConfigCommandExecute, OnLayoutConfigCommandCanExecute);
            OptionsConfigCommand = new Command(OnOptionsConfigCommandExecute, OnOptionsConfigCommandCanExecute);
            GridConfigCommand = new Command(OnGridConfigCommandExecute, OnGridConfigCommandCanExecute);
            SaveCommand = new Command(OnSaveCommandExecute, OnSaveCommandCanExecute);
            // Save As, Load, New and Close have no CanExecute, so they stay enabled in working
            // mode too.
            SaveAsCommand = new Command(OnSaveAsCommandExecute);
            LoadCommand = new Command(OnLoadCommandExecute);
            NewCommand = new Command(OnNewCommandExecute);
            CloseCommand = new Command(OnCloseCommandExecute);
            PreviewConfigCommand = new Command(OnPreviewConfigCommandExecute, OnPreviewConfigCommandCanExecute);
            TakeCommand = new Command(OnTakeCommandExecute, OnTakeCommandCanExecute);
            AbortAllCommand = new Command(OnAbortAllCommandExecute, OnAbortAllCommandCanExecute);
            StopAllCommand = new Command(OnStopAllCommandExecute, OnStopAllCommandCanExecute);
            StopGroupDefaultCommand = new Command(OnStopGroupDefaultCommandExecute, OnStopGroupDefaultCommandCanExecute);
            StopGroup1Command = new Command(OnStopGroup1CommandExecute, OnStopGroup1CommandCanExecute);
            StopGroup2Command = new Command(OnStopGroup2CommandExecute, OnStopGroup2CommandCanExecute);
            StopGroup3Command = new Command(OnStopGroup3CommandExecute, OnStopGroup3CommandCanExecute);

            SetTitle();
            // May load a file and start working mode, so it must run after every command exists.
            ProcessStartupArguments();
        }
        /// <summary>
        /// Binds the named special-button actions to this view model's commands, then gives each
        /// special button model the processor; null entries in the repository are skipped.
        /// </summary>
        void InitializeSpecialButtons()
        {
            _specBtnProcessor.UnregisterAllCommands();//just to be safe (reentrance in creationix in never safe !)
            _specBtnProcessor.RegisterCommand(SpecialButtonsHelper.s_abortAll, AbortAllCommand);
            _specBtnProcessor.RegisterCommand(SpecialButtonsHelper.s_stopAll, StopAllCommand);
            _specBtnProcessor.RegisterCommand(SpecialButtonsHelper.s_stopDefault, StopGroupDefaultCommand);
            _specBtnProcessor.RegisterCommand(SpecialButtonsHelper.s_stopGroup1, StopGroup1Command);
            _specBtnProcessor.RegisterCommand(SpecialButtonsHelper.s_stopGroup2, StopGroup2Command);
            _specBtnProcessor.RegisterCommand(SpecialButtonsHelper.s_stopGroup3, StopGroup3Command);
            _specBtnProcessor.RegisterCommand(SpecialButtonsHelper.s_take, TakeCommand);
            // Deinitialization passes null here to detach the processor again.
            foreach (SpecialButtonModel specBtnModel in Model.SpecBtnsRepo.SpecialButtons)
            {
                specBtnModel?.SetSpecialButtonProcessor(_specBtnProcessor);
            }
        }
        /// <summary>
        /// Reverse of InitializeSpecialButtons: the command map is cleared and every button loses
        /// its processor.
        /// </summary>
        void DeinitializeSpecialButtons()
        {
            _specBtnProcessor.UnregisterAllCommands();
            foreach (SpecialButtonModel specBtnModel in Model.SpecBtnsRepo.SpecialButtons)
            {
                specBtnModel?.SetSpecialButtonProcessor(null);
            }
        }

        /// <summary>
        /// Gathers shortcut sources: one wrapper per (name, key) pair reported by view plug-ins and
        /// then animator plug-ins that support shortcuts, plus animators that are sources
        /// themselves and every special button. For example, a plug-in reporting two shortcuts adds
        /// two wrappers that share that plug-in.
        /// </summary>
        void InitializeShortCuts()
        {
            List<IShortCutSource> actions = new List<IShortCutSource>();
            foreach (var viewPluginVM in _viewPlugins)
            {
                ITitlePluginWithShortCut plugin = viewPluginVM.PluginModel.ViewPlugin as ITitlePluginWithShortCut;
                if (plugin != null)
                {
                    List<Tuple<string, ShortCutKey>> supportedShortCuts = new List<Tuple<string, ShortCutKey>>();
                    plugin.GetSupportedShortCuts(supportedShortCuts);
                    foreach (var supportedShortCut in supportedShortCuts)
                    {
                        actions.Add(new ShortCutWrapper(supportedShortCut.Item1, supportedShortCut.Item2, plugin));
                    }
                }
            }
            foreach (var animVM in _animators)
            {
                ITitlePluginWithShortCut plugin = animVM.PluginModel.TitlePlugin as ITitlePluginWithShortCut;
                if (plugin != null)
                {
                    List<Tuple<string, ShortCutKey>> supportedShortCuts = new List<Tuple<string, ShortCutKey>>();
                    plugin.GetSupportedShortCuts(supportedShortCuts);
                    foreach (var supportedShortCut in supportedShortCuts)
                    {
                        actions.Add(new ShortCutWrapper(supportedShortCut.Item1, supportedShortCut.Item2, plugin));
                    }
                }
            }

            // A deferred LINQ query; it is enumerated only when the shortcut manager reads it.
            var sources = _animators.OfType<IShortCutSource>()
                .Concat(Model.SpecBtnsRepo.SpecialButtons)
                .Concat(actions);

            // Local or global registration follows the live property, which the toggle callback
            // can change while running.
            if (!UseGlobalShortCuts)
                _shortCutManager.InitializeLocal(sources);
            else
                _shortCutManager.InitializeGlobal(sources);
        }

        void DeinitializeShortCuts()
        {
            _shortCutManager.Deinitialize();
        }
        /// <summary>
        /// Built the same way as the shortcut sources. The manager returns null on success and
        /// otherwise an error text, which is shown without stopping Start.
        /// </summary>
        void InitializeGPIEvents()
        {
            List<IGPIEventSource> actions = new List<IGPIEventSource>();
            foreach (var viewPluginVM in _viewPlugins)
            {
                ITitlePluginWithGPIEvents plugin = viewPluginVM.PluginModel.ViewPlugin as ITitlePluginWithGPIEvents;
                if (plugin != null)
                {
                    List<Tuple<string, string>> supportedGpiEvents = new List<Tuple<string, string>>();
                    plugin.GetSupportedGPIEvents(supportedGpiEvents);
                    foreach (var supportedGpiEvent in supportedGpiEvents)
                    {
                        actions.Add(new GPIEventWrapper(supportedGpiEvent.Item1, supportedGpiEvent.Item2, plugin));
                    }
                }
            }
            foreach (var animVM in _animators)
            {
                ITitlePluginWithGPIEvents plugin = animVM.PluginModel.TitlePlugin as ITitlePluginWithGPIEvents;
                if (plugin != null)
                {
                    List<Tuple<string, string>> supportedGpiEvents = new List<Tuple<string, string>>();
                    plugin.GetSupportedGPIEvents(supportedGpiEvents);
                    foreach (var supportedGpiEvent in supportedGpiEvents)
                    {
                        actions.Add(new GPIEventWrapper(supportedGpiEvent.Item1, supportedGpiEvent.Item2, plugin));
                    }
                }
            }

            var sources = _animators.OfType<IGPIEventSource>()
                .Concat(Model.SpecBtnsRepo.SpecialButtons)
                .Concat(actions);

            // The error message is not awaited, so Start carries on with GPI events unavailable.
            string gpiError = _GPIEventManager.Initialize(sources);
            if (gpiError != null)
                _msgService.ShowAsync(string.Format(StringResources.Error_NoGPI, gpiError), Title, MessageButton.OK, MessageImage.Error);
        }
        void DeinitializeGPIEvents()
        {
            _GPIEventManager.Deinitialize();
        }

        /// <summary>
        /// Loads the first configuration file named on the command line, then may start working
        /// mode. A failed load is reported and the auto-start check still runs, using whatever
        /// configuration the model then holds.
        /// </summary>
        void ProcessStartupArguments()
        {
            try
            {
                // The argument must be an absolute path and have the config extension, compared
                // without regard to case: "C:\cfg\Match.SLSPORTTITLECFG" matches, while a bare
                // "match.SLSportTitleCfg" does not.
                string filePath = _startupInfoProvider.Arguments.FirstOrDefault(s => Path.IsPathRooted(s) && string.Compare(Path.GetExtension(s), s_configFileExt, true)==0);
                if (!string.IsNullOrEmpty(filePath))
                {
                    Model.Load(filePath);

                    CreateViewModels();

                    Unsaved = false;
                }
            }
            catch (Exception e)
            {
                _msgService.ShowAsync(e.Message, Title, MessageButton.OK, MessageImage.Error);
            }
            // "-connect" must match exactly, case included; the run-on-load option comes from the
            // configuration that was just loaded, if any.
            if (_startupInfoProvider.Arguments.FirstOrDefault(s => s == s_connect) != null || Model.OptionsModel.IsRunOnLoad)
            {
                if (OnStartCommandCanExecute())
                    OnStartCommandExecute();
            }
        }

        /// <summary>
        /// Passes straight through to the base title; the protected setter is what SetTitle writes.
        /// </summary>
        public override string Title
        {
            get
            {
                return base.Title;
            }
            protected set
            {
                base.Title = value;
            }
        }
        //this is mandatory to notify the view to refresh the commands
        protected override void OnViewModelPropertyChanged(IViewModel viewModel, string propertyName)
        {
            // Commands are invalidated before the base handler runs, so a change such as an
            // animator's TakeAllowed flipping re-enables or disables the bound buttons.
            base.ViewModelCommandManager.InvalidateCommands(false);
            base.OnViewModelPropertyChanged(viewModel, propertyName);
        }

        /// <summary>
        /// Reads Model, so it must not run before Model has been assigned.
        /// </summary>
        void SetTitle()
        {
            if (string.IsNullOrEmpty(Model.ConfigurationFileName))
            {
                Title = s_untitledTemplate;
            }
            else
            {
                if (Unsaved)
                    Title = string.Format(s_unsaveTemplate, Path.GetFileName(Model.ConfigurationFileName));
                else
                    Title = string.Format(s_saveTemplate, Path.GetFileName(Model.ConfigurationFileName));
            }
        }

        /// <summary>
        /// Order matters: plug-ins are connected first, then the preview is built because animators
        /// take its control, and tabs come last because they are built from the animators, the view
        /// plug-ins and the preview.
        /// </summary>
        void CreateViewModels()
        {
            // Links the plug-in models through the model's associator before any view model reads
            // them.
            TitleDataObjectHelper.ConnectPlugins(Model.PluginModelRepo, Model.Associator);

            CreatePreview();
            CreateAnimators();
            CreateViewPlugins();
            CreateTabs();
        }

        /// <summary>
        /// Handlers are detached from the old animator view models before the list is cleared, so
        /// discarded instances no longer call Animator_OnButtonClick.
        /// </summary>
        void CreateAnimators()
        {
            foreach (var animVM in _animators)
            {
                animVM.OnButtonClick -= Animator_OnButtonClick;
            }

            _animators.Clear();
            foreach (TitlePluginModel pluginModel in Model.PluginModelRepo.Models.OfType<TitlePluginModel>())
            {
                if (pluginModel.IsAnimator)
                {
                    // Only title plug-ins flagged as animators get a view model; the preview
                    // control is null when there is no preview.
                    AnimatorViewModel animatorVM = _vmFactory.CreateViewModel<AnimatorViewModel>(Tuple.Create(pluginModel, _preview?.PreviewCtrl));
                    animatorVM.OnButtonClick += Animator_OnButtonClick;
                    _animators.Add(animatorVM);
                }
            }
        }

        /// <summary>
        /// A plug-in whose view model cannot be created is reported and left out, and the remaining
        /// plug-ins are still added.
        /// </summary>
        void CreateViewPlugins()
        {
            _viewPlugins.Clear();
            foreach (ViewPluginModel pluginModel in Model.PluginModelRepo.Models.OfType<ViewPluginModel>())
            {
                try
                {
                    _viewPlugins.Add(_vmFactory.CreateViewModel<ViewPluginViewModel>(pluginModel));
                }
                catch (Exception e)
                {
                    // The message is not awaited, so the loop continues while it is shown.
                    _msgService.ShowAsync(string.Format("Unable to create view plug-in '{0}. {1}'", pluginModel.Name, e.Message), Title, MessageButton.OK, MessageImage.Error);
                }
            }
        }

        /// <summary>
        /// One tab view model per tab model, each built from the current animators, view plug-ins
        /// and preview.
        /// </summary>
        void CreateTabs()
        {
            _tabs.Clear();
            foreach (TabModel tabModel in Model.TabModelRepo.Models)
            {
                _tabs.Add(_vmFactory.CreateViewModel<TabViewModel>(new TabViewModelCreationContext(tabModel, _animators, _viewPlugins, _preview)));
            }

            // The first tab, or null when there are none.
            SelectedTab = _tabs.FirstOrDefault();
        }

        /// <summary>
        /// Replaces the previous preview view model, or sets it to null when the preview is
        /// switched off.
        /// </summary>
        void CreatePreview()
        {
            _preview = Model.PreviewModel.ShowPreview ? _vmFactory.CreateViewModel<PreviewViewModel>(Model.PreviewModel) : null;
        }

        /// <summary>
        /// Keeps one active button within the default group: a click on a different default-group
        /// animator un-clicks the previously recorded one. For example, A then B, both default,
        /// un-clicks A and records B; a later click on a Group1 animator changes nothing and B
        /// stays recorded.
        /// </summary>
        private void Animator_OnButtonClick(object obj)
        {
            // A repeated click on the recorded animator does nothing.
            if (obj != _last_active_animator)
            {
                var model = obj as AnimatorViewModel;
                if (model != null && model.PluginModel.Group == PluginGroup.DefaultGroup)
                {
                    (_last_active_animator as AnimatorViewModel)?.UnclickButton();
                    _last_active_animator = obj;
                }
            }
        }
    }
}
