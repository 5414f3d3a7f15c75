/*
 * Presents the repository's plugin models of one concrete type as a filtered, selectable list, and
 * builds a separate configuration view model for whichever model is selected. Setting ModelRepo
 * rebuilds the collection view through its change callback. Setting SelectedModel creates a new
 * TConfigViewModel through the factory, which in turn updates IsConfigViewModelSelected, so one
 * selection change ripples through three properties. The remove, move-up and move-down commands
 * act on the selected model through the repository. Adding is left to subclasses, which can call
 * SelectFirstItem to bring the selection back in line with the view.
 */
using System.ComponentModel;
using System.Windows.Data;
using Catel;
using Catel.Data;
using Catel.MVVM;
using BraleLin.Models;

namespace BraleLin.ViewModels
{
    /// <summary>
    /// PluginsConfigViewModel class.
    /// </summary>
    internal abstract class PluginsConfigViewModel<TModel, TConfigViewModel>
        : Catel.MVVM.ViewModelBase
        where TModel : PluginModelBase
        where TConfigViewModel : IViewModel
    {
        /// <summary>
        /// Used on every selection change to build the config view model, so it must be assigned
        /// before SelectedModel is first set; the constructor assigns it before the initial
        /// selection.
        /// </summary>
        IViewModelFactory _vmFactory;
        PluginModelBuilder _modelBuilder;
        /// <summary>
        /// Built by OnModelRepoChanged and stays null until ModelRepo has been assigned.
        /// </summary>
        ICollectionView _pluginModelsView;

        /// <summary>
        /// PluginsConfigViewModel constructor.
        /// </summary>
        public PluginsConfigViewModel(PluginModelRepository titlePluginModelRepo,
            IViewModelFactory vmFactory, PluginTabAssociator associator, PluginModelBuilder modelBuilder)
        {
            Argument.IsNotNull(nameof(titlePluginModelRepo), titlePluginModelRepo);
            Argument.IsNotNull(nameof(vmFactory), vmFactory);
            Argument.IsNotNull(nameof(associator), associator);
            Argument.IsNotNull(nameof(modelBuilder), modelBuilder);

            Associator = associator;

            // Assigning the repository fires OnModelRepoChanged, which creates the collection view
            // that PluginModels returns; the initial selection below depends on this having
            // happened first.
            ModelRepo = titlePluginModelRepo;

            _modelBuilder = modelBuilder;

            _vmFactory = vmFactory;

            AddCommand = new Command(OnAddExecute);
            RemoveCommand = new Command(OnRemoveExecute, OnRemoveCanExecute);
            MoveUpCommand = new Command(OnMoveUpCommandExecute, OnMoveUpCanExecute);
            MoveDownCommand = new Command(OnMoveDownCommandExecute, OnMoveDownCanExecute);

            // The initial selection is the view's current item; if the view is empty the cast
            // yields null and no config view model is created.
            SelectedModel = PluginModels.CurrentItem as TModel;
        }

        public PluginModelBuilder ModelBuilder
        {
            get { return _modelBuilder; }
        }

        public static readonly PropertyData AssociatorProperty = RegisterProperty(nameof(Associator), typeof(PluginTabAssociator), null, isModelProperty: true);

        /// <summary>
        /// PluginTabAssociator
        /// </summary>
        [Model]
        public PluginTabAssociator Associator
        {
            get { return GetValue<PluginTabAssociator>(AssociatorProperty); }
            private set { SetValue(AssociatorProperty, value); }
        }

        public static readonly PropertyData ModelRepoProperty = RegisterProperty(nameof(ModelRepo),
            typeof (PluginModelRepository), null,
            (sender, e) => ((PluginsConfigViewModel<TModel, TConfigViewModel>) sender).OnModelRepoChanged(), 
            isModelProperty: true);

        /// <summary>
        /// PluginModelRepository
        /// </summary>
        [Model]
        public PluginModelRepository ModelRepo
        {
            get { return GetValue<PluginModelRepository>(ModelRepoProperty); }
            private set { SetValue(ModelRepoProperty, value); }
        }

        void OnModelRepoChanged()
        {
            // A fresh view is created over the repository's model collection, so replacing the
            // repository discards any previous view and its current position.
            _pluginModelsView = new CollectionViewSource() {Source = ModelRepo.Models}.View;
            // The repository may hold models of several types and only TModel instances are shown,
            // which is why later reads of CurrentItem can cast with as TModel.
            _pluginModelsView.Filter = m => m is TModel;
        }

        public ICollectionView PluginModels
        {
            get { return _pluginModelsView; }
        }

        public static readonly PropertyData SelectedModelProperty = RegisterProperty(nameof (SelectedModel),
            typeof (TModel), null, 
            (sender, e) => ((PluginsConfigViewModel<TModel, TConfigViewModel>) sender).OnSelectedModelChanged(), 
            isModelProperty: true);

        public TModel SelectedModel
        {
            get { return GetValue<TModel>(SelectedModelProperty); }
            set { SetValue(SelectedModelProperty, value); }
        }
        
        void OnSelectedModelChanged()
        {
            // A new config view model is created on every selection change, with the selected
            // model passed to the factory as its data; clearing the selection sets the config view
            // model back to null.
            SelectedConfigViewModel = SelectedModel != null ? _vmFactory.CreateViewModel<TConfigViewModel>(SelectedModel) : default(TConfigViewModel);
        }

        public static readonly PropertyData SelectedConfigViewModelProperty = RegisterProperty(nameof (SelectedConfigViewModel),
            typeof (TConfigViewModel), null,
            (sender, e) => ((PluginsConfigViewModel<TModel, TConfigViewModel>) sender).OnSelectedConfigViewModelChanged(),
            isModelProperty: true);

        public TConfigViewModel SelectedConfigViewModel
        {
            get { return GetValue<TConfigViewModel>(SelectedConfigViewModelProperty); }
            set { SetValue(SelectedConfigViewModelProperty, value); }
        }

        void OnSelectedConfigViewModelChanged()
        {
            // Mirrors whether a config view model exists, so the view can bind to a plain boolean
            // instead of testing for null.
            IsConfigViewModelSelected = SelectedConfigViewModel != null;
        }

        public static readonly PropertyData IsConfigViewModelSelectedProperty =
            RegisterProperty<bool>(nameof (IsConfigViewModelSelected), typeof (bool), false, isModelProperty: true);

        public bool IsConfigViewModelSelected
        {
            get { return GetValue<bool>(IsConfigViewModelSelectedProperty); }
            set { SetValue(IsConfigViewModelSelectedProperty, value); }
        }

        /// <summary>
        /// AddCommand
        /// </summary>
        public Command AddCommand { get; private set; }

        /// <summary>
        /// RemoveCommand
        /// </summary>
        public Command RemoveCommand { get; private set; }

        /// <summary>
        /// MoveUpCommand
        /// </summary>
        public Command MoveUpCommand { get; private set; }

        /// <summary>
        /// MoveDownCommand
        /// </summary>
        public Command MoveDownCommand { get; private set; }
        
        #region RemoveCommand
        /// <summary>
        /// Method to check whether the RemoveCommand command can be executed.
        /// </summary>
        /// <returns><c>true</c> if the command can be executed; otherwise <c>false</c></returns>
        bool OnRemoveCanExecute()
        {
            return SelectedModel != null;
        }

        /// <summary>
        /// Method to invoke when the RemoveCommand command is executed.
        /// </summary>
        void OnRemoveExecute()
        {
            ModelRepo.RemoveModel(SelectedModel);

            // After removal the selection moves to the first remaining item; if no TModel items
            // remain, CurrentItem is null, so the selection and the config view model are cleared.
            SelectFirstItem();
        }
        #endregion

        #region MoveUpCommand
        /// <summary>
        /// Method to check whether the MoveUpCommand command can be executed.
        /// </summary>
        /// <returns><c>true</c> if the command can be executed; otherwise <c>false</c></returns>
        bool OnMoveUpCanExecute()
        {
            // Besides needing a selection, the command is gated by the repository's own position
            // check for that model.
            return SelectedModel != null && ModelRepo.CanMoveUp(SelectedModel);
        }

        /// <summary>
        /// Method to invoke when the MoveUpCommand command is executed.
        /// </summary>
        void OnMoveUpCommandExecute()
        {
            if (SelectedModel != null)
            {
                ModelRepo.MoveUp(SelectedModel);

                // The selection itself does not change when a model moves, so the can-execute
                // checks are forced to run again; otherwise MoveUp and MoveDown could stay enabled
                // or disabled according to the model's old position.
                ViewModelCommandManager.InvalidateCommands();
            }
        }
        #endregion

        #region MoveDownCommand
        /// <summary>
        /// Method to check whether the MoveDownCommand command can be executed.
        /// </summary>
        /// <returns><c>true</c> if the command can be executed; otherwise <c>false</c></returns>
        bool OnMoveDownCanExecute()
        {
            return SelectedModel != null && ModelRepo.CanMoveDown(SelectedModel);
        }

        /// <summary>
        /// Method to invoke when the MoveDownCommand command is executed.
        /// </summary>
        void OnMoveDownCommandExecute()
        {
            if (SelectedModel != null)
            {
                ModelRepo.MoveDown(SelectedModel);

                // Re-evaluated for the same reason as after MoveUp, since the model's new position
                // may change what either move command allows.
                ViewModelCommandManager.InvalidateCommands();
            }
        }
        #endregion

        protected void SelectFirstItem()
        {
            // Resets the view's current position to its first TModel item and copies that item
            // into SelectedModel, which triggers creation of the matching config view model.
            PluginModels.MoveCurrentToFirst();
            SelectedModel = PluginModels.CurrentItem as TModel;
        }

        /// <summary>
        /// Subclasses decide how a new model is built, named and added to the repository.
        /// </summary>
        protected abstract void OnAddExecute();
    }
}
