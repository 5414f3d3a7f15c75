/*
 * Edits one title plugin model: its name, processor count, group, GPI event, the plugin
 * implementation taken from the model's plugin manager, its shortcuts and its association with
 * each tab. The constructor builds the shortcut and tab-association child view models from the
 * model and fills the lists offered for selection. It then selects the plugin entry that matches
 * the model's current plugin, without creating a new instance. Later changes to SelectedPlugin
 * create a new plugin instance through the manager and write it to the model through TitlePlugin,
 * and the two commands open that instance's own configuration dialogs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using Catel;
using Catel.Data;
using Catel.MVVM;
using Catel.Windows;
using BraleLin.GPIEvents.Implementations;
using BraleLin.Helpers;
using BraleLin.Models;
using TitlePluginsInterfaces.Interfaces;

namespace BraleLin.ViewModels
{
    /// <summary>
    /// TitlePluginConfigViewModel class.
    /// </summary>
    internal class TitlePluginConfigViewModel
        : Catel.MVVM.ViewModelBase
    {
        /// <summary>
        /// One association view model per tab in the tab repository, filled by
        /// FillPluginTabAssociationTabs.
        /// </summary>
        readonly ObservableCollection<PluginTabAssociationViewModel> _tabs = 
            new ObservableCollection<PluginTabAssociationViewModel>();

        readonly ObservableCollection<int> _availableProcessors;
        readonly ObservableCollection<PluginInfo> _availablePlugins;
        readonly ObservableCollection<string> _availableGPIEvents;
        IViewModelFactory _vmFactory;
        TabModelRepository _tabModelRepo;
        PluginGroupRepository _groupRepo;
        /// <summary>
        /// Backing field for SelectedPlugin; during construction it is written directly, so the
        /// plugin creation done by the setter is skipped.
        /// </summary>
        PluginInfo _selectedPlugin;
        ShortCutConfigViewModel _shortCutConfigViewModel;


        /// <summary>
        /// TitlePluginConfigViewModel constructor.
        /// </summary>
        public TitlePluginConfigViewModel(TitlePluginModel model, IViewModelFactory vmFactory,
            TabModelRepository tabModelRepo, PluginGroupRepository groupRepo,
            ShortCutsCombiner shortCutsCombiner)
        {
            Argument.IsNotNull(nameof(model), model);
            Argument.IsNotNull(nameof(vmFactory), vmFactory);
            Argument.IsNotNull(nameof(tabModelRepo), tabModelRepo);
            Argument.IsNotNull(nameof(groupRepo), groupRepo);
            Argument.IsNotNull(nameof(shortCutsCombiner), shortCutsCombiner);

            _groupRepo = groupRepo;

            _vmFactory = vmFactory;

            _tabModelRepo = tabModelRepo;

            // Model must be set before the two calls below, which both pass it to the factory.
            Model = model;

            CreateShortCutConfigViewModel();

            FillPluginTabAssociationTabs();

            // One entry per processor count from 1 up to the count reported by SystemHelper; for
            // example, 4 processors give 1, 2, 3, 4.
            _availableProcessors =
                new ObservableCollection<int>(Enumerable.Range(1, SystemHelper.GetProcessorsCount()));

            _availablePlugins = new ObservableCollection<PluginInfo>(model.TitlePluginMgr.Plugins);

            List<string> availableGPIEvents = GPIEventHandler.GPIEventNames();
            // An empty string is placed first, ahead of the event names, as an extra entry in the
            // list.
            availableGPIEvents.Insert(0, "");
            _availableGPIEvents = new ObservableCollection<string>(availableGPIEvents);

            // Runs after _availablePlugins is filled, since it searches that list.
            SetSelectedPluginNotCreateNewTitlePlugin();

            ShowPluginConfigCommand = new Command(OnShowPluginConfigExecute);
            // This command's can-execute depends on TitlePlugin, which changes whenever a
            // different plugin is chosen.
            ShowPluginRuntimeConfigCommand = new Command(OnShowPluginRuntimeConfigExecute,
                OnShowPluginRuntimeConfigCanExecute);
        }
        

        /// <summary>
        /// Registered as the model that the ViewModelToModel properties below read and write; its
        /// attribute turns off IEditableObject support for this model.
        /// </summary>
        public static readonly PropertyData ModelProperty = RegisterProperty(nameof(Model), typeof(TitlePluginModel), null, isModelProperty: true);

        /// <summary>
        /// TitlePluginModel
        /// </summary>
        [Model(SupportIEditableObject = false)]
        public TitlePluginModel Model
        {
            get { return GetValue<TitlePluginModel>(ModelProperty); }
            private set { SetValue(ModelProperty, value); }
        }

        /// <summary>
        /// Mapped onto Model.TitlePlugin, so setting it replaces the plugin instance held by the
        /// model itself.
        /// </summary>
        public static readonly PropertyData TitlePluginProperty =
            RegisterProperty(nameof (TitlePlugin), typeof (ITitlePluginExt), isModelProperty: true);

        /// <summary>
        /// TitlePlugin
        /// </summary>
        [ViewModelToModel(nameof (Model))]
        public ITitlePluginExt TitlePlugin
        {
            get
            {
                return GetValue<ITitlePluginExt>(TitlePluginProperty);
            }
            set
            {
                SetValue(TitlePluginProperty, value);
            }
        }

        public static readonly PropertyData NameProperty =
            RegisterProperty(nameof (Name), typeof (string), isModelProperty: true);

        /// <summary>
        /// Model Name
        /// </summary>
        [ViewModelToModel(nameof (Model))]
        public string Name
        {
            get
            {
                return GetValue<string>(NameProperty);
            }
            set
            {
                SetValue(NameProperty, value);
            }
        }

        public static readonly PropertyData ProcessorsUseProperty =
            RegisterProperty(nameof (ProcessorsUse), typeof (int), isModelProperty: true);

        /// <summary>
        /// Model ProcessorsUse
        /// </summary>
        [ViewModelToModel(nameof (Model))]
        public int ProcessorsUse
        {
            get
            {
                return GetValue<int>(ProcessorsUseProperty);
            }
            set
            {
                SetValue(ProcessorsUseProperty, value);
            }
        }

        public static readonly PropertyData GroupProperty =
            RegisterProperty(nameof (Group), typeof (PluginGroup), isModelProperty: true);

        /// <summary>
        /// Model Group
        /// </summary>
        [ViewModelToModel(nameof (Model))]
        public PluginGroup Group
        {
            get
            {
                return GetValue<PluginGroup>(GroupProperty);
            }
            set
            {
                SetValue(GroupProperty, value);
            }
        }

        public static readonly PropertyData GPIEventNameProperty =
            RegisterProperty(nameof (GPIEventName), typeof (string), isModelProperty: true);

        /// <summary>
        /// Model GPIEventName
        /// </summary>
        [ViewModelToModel(nameof (Model))]
        public string GPIEventName
        {
            get
            {
                return GetValue<string>(GPIEventNameProperty);
            }
            set
            {
                SetValue(GPIEventNameProperty, value);
            }
        }

        /// <summary>
        /// SelectedPlugin
        /// </summary>
        public PluginInfo SelectedPlugin
        {
            get { return _selectedPlugin; }
            set
            {
                // The null test lets an assignment through whenever nothing is selected yet, even
                // when the new value is also null; otherwise only a different PluginInfo passes.
                if (_selectedPlugin == null || _selectedPlugin != value)
                {
                    _selectedPlugin = value;

                    // Selecting null leaves TitlePlugin, and so the model's plugin, unchanged;
                    // only a non-null selection replaces them.
                    if (_selectedPlugin != null)
                    {
                        ITitlePluginExt titlePlugin;
                        // Each new choice asks the manager for a fresh plugin instance, created
                        // from the entry's name alone.
                        Model.TitlePluginMgr.CreatePlugin(_selectedPlugin.Name, out titlePlugin);
                        TitlePlugin = titlePlugin;
                    }

                    // Raised by hand because SelectedPlugin is backed by a plain field rather than
                    // a registered Catel property.
                    RaisePropertyChanged(() => SelectedPlugin);
                }
            }
        }

        public ShortCutConfigViewModel ShortCutConfigViewModel
        {
            get { return _shortCutConfigViewModel; }
        }

        public IReadOnlyCollection<PluginTabAssociationViewModel> Tabs
        {
            get { return _tabs; }
        }

        public IReadOnlyCollection<int> AvailableProcessors
        {
            get { return _availableProcessors; }
        }

        public IReadOnlyCollection<PluginInfo> AvailablePlugins
        {
            get { return _availablePlugins; }
        }

        public IReadOnlyCollection<string> AvailableGPIEvents
        {
            get { return _availableGPIEvents; }
        }

        public IReadOnlyCollection<PluginGroup> AvailableGroups
        {
            // Returned straight from the group repository, so it reflects whatever groups that
            // repository currently holds.
            get { return _groupRepo.Groups; }
        }

        public static readonly PropertyData SelectedTabProperty =
            RegisterProperty(nameof (SelectedTab), typeof (PluginTabAssociationViewModel), isModelProperty: true);

        /// <summary>
        /// SelectedTab
        /// </summary>
        public PluginTabAssociationViewModel SelectedTab
        {
            get
            {
                return GetValue<PluginTabAssociationViewModel>(SelectedTabProperty);
            }
            set
            {
                SetValue(SelectedTabProperty, value);
            }
        }

        /// <summary>
        /// ShowPluginConfigCommand
        /// </summary>
        public Command ShowPluginConfigCommand { get; private set; }

        /// <summary>
        /// ShowPluginRuntimeConfigCommand
        /// </summary>
        public Command ShowPluginRuntimeConfigCommand { get; private set; }


        #region ShowPluginConfigCommand
        /// <summary>
        /// Method to invoke when the ShowPluginConfigCommand command is executed.
        /// </summary>
        private void OnShowPluginConfigExecute()
        {
            bool ok;
            // Opens the plugin's dialog, owned by the active window; nothing happens when no
            // plugin is set, and the returned ok flag is not used.
            TitlePlugin?.ShowConfigDialog(Application.Current.GetActiveWindow(), out ok);
        }
        #endregion

        #region ShowPluginRuntimeConfigCommand
        /// <summary>
        /// Method to check whether the ShowPluginRuntimeConfigCommand command can be executed.
        /// </summary>
        /// <returns><c>true</c> if the command can be executed; otherwise <c>false</c></returns>
        private bool OnShowPluginRuntimeConfigCanExecute()
        {
            // False when no plugin is set; otherwise whatever the plugin reports.
            return TitlePlugin?.SupportedRunTimeConfig ?? false;
        }

        /// <summary>
        /// Method to invoke when the ShowPluginRuntimeConfigCommand command is executed.
        /// </summary>
        private void OnShowPluginRuntimeConfigExecute()
        {
            bool ok;
            // Opens the runtime dialog the same way, passing false as the extra argument; the ok
            // flag is again not used.
            TitlePlugin?.ShowRunTimeConfigDialog(Application.Current.GetActiveWindow(), false, out ok);
        }
        #endregion

        void CreateShortCutConfigViewModel()
        {
            // The shortcut editor receives the whole title plugin model as its data.
            _shortCutConfigViewModel = _vmFactory.CreateViewModel<ShortCutConfigViewModel>(Model);
        }

        void SetSelectedPluginNotCreateNewTitlePlugin()
        {
            // Matches by name against the model's existing plugin; if the model has none or no
            // entry has that name, the selection is null. Writing the field directly avoids the
            // setter, which would create a fresh instance and replace the model's plugin.
            _selectedPlugin = _availablePlugins.FirstOrDefault(p => p.Name == Model.TitlePlugin?.Name);

            RaisePropertyChanged(() => SelectedPlugin);
        }

        void FillPluginTabAssociationTabs()
        {
            _tabs.Clear();

            foreach (TabModel tabModel in _tabModelRepo.Models)
            {
                // Each association view model gets a tuple pairing this model, cast to
                // PluginModelBase, with one tab model.
                _tabs.Add(_vmFactory.CreateViewModel<PluginTabAssociationViewModel>(Tuple.Create((PluginModelBase)Model, tabModel)));
            }

            // Selects the first tab, or null when the repository has no tabs.
            SelectedTab = _tabs.FirstOrDefault();
        }
    }
}
