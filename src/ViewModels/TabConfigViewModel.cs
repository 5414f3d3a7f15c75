/*
 * Manages the tabs held in a TabModelRepository: selecting, adding and removing them.
 * HasSelectedTab mirrors whether a tab is selected, and the SelectedTab change callback keeps it
 * in step. A new tab copies the plugin associations of the currently selected tab through the
 * PluginTabAssociator. Removing a tab moves the selection to the first remaining one.
 */
using BraleLin.Models;
using Catel;
using Catel.Data;
using Catel.MVVM;
using System.Collections.Generic;
using System.Linq;

namespace BraleLin.ViewModels
{
    internal class TabConfigViewModel : ViewModelBase
    {
        public static readonly PropertyData TabModelRepoProperty = RegisterProperty(
            nameof(TabModelRepo), typeof(TabModelRepository));
        public static readonly PropertyData SelectedTabProperty = RegisterProperty(
            nameof(SelectedTab), typeof(TabModel), null,
            (viewmodel, args) => ((TabConfigViewModel)viewmodel).OnSelectedTabChanged()
            );
        public static readonly PropertyData HasSelectedTabProperty = RegisterProperty(
            nameof(HasSelectedTab), typeof(bool));

        public static readonly PropertyData AssociatorProperty = RegisterProperty(
            nameof(Associator), typeof(PluginTabAssociator));

        [Model]
        public PluginTabAssociator Associator
        {
            get { return GetValue<PluginTabAssociator>(AssociatorProperty); }
            private set { SetValue(AssociatorProperty, value); }
        }

        [Model]
        public TabModelRepository TabModelRepo
        {
            get { return GetValue<TabModelRepository>(TabModelRepoProperty); }
            private set { SetValue(TabModelRepoProperty, value); }
        }

        public IReadOnlyCollection<TabModel> TabModels
        {
            get { return TabModelRepo.Models; }
        }

        public TabModel SelectedTab
        {
            get { return GetValue<TabModel>(SelectedTabProperty); }
            set { SetValue(SelectedTabProperty, value); }
        }

        private void OnSelectedTabChanged()
        {
            HasSelectedTab = SelectedTab != null;
        }

        public bool HasSelectedTab
        {
            get { return GetValue<bool>(HasSelectedTabProperty); }
            private set { SetValue(HasSelectedTabProperty, value); }
        }

        public Command AddTabCommand { get; private set; }
        public Command RemoveTabCommand { get; private set; }

        /// <summary>
        /// Removal is offered only while a tab is selected, since RemoveModel receives SelectedTab.
        /// </summary>
        private bool OnRemoveTabCommandCanExecute()
        {
            return SelectedTab != null;
        }

        private void OnRemoveTabCommandExecute()
        {
            TabModelRepo.RemoveModel(SelectedTab);
            // Picks the first remaining tab, or null once the repository is empty. A null
            // selection turns HasSelectedTab off and disables removal.
            SelectedTab = TabModels.FirstOrDefault();
        }

        private void OnAddTabCommandExecute()
        {
            var tabModel = TabModelRepo.AddModel();

            // With no selection, the new tab starts without copied associations.
            if (SelectedTab != null)
            {
                Associator.CopyAssociations(SelectedTab, tabModel);
            }

            // Auto-selects only when the added tab is the only one, for example after adding to an
            // empty list. Otherwise the current selection stays.
            if (TabModels.Count == 1)
            {
                SelectedTab = TabModels.FirstOrDefault();
            }

        }

        public override string Title
        {
            get
            {
                return "Tab configuration";
            }
        }

        public TabConfigViewModel(TabModelRepository tabModelRepo, PluginTabAssociator associator)
        {
            Argument.IsNotNull(nameof(tabModelRepo), tabModelRepo);
            Argument.IsNotNull(nameof(associator), associator);

            Associator = associator;

            TabModelRepo = tabModelRepo;

            // Adding has no can-execute check, so it is always available.
            AddTabCommand = new Command(OnAddTabCommandExecute);
            RemoveTabCommand = new Command(OnRemoveTabCommandExecute, OnRemoveTabCommandCanExecute);

            // Initial selection, which is null when the repository holds no tabs.
            SelectedTab = TabModels.FirstOrDefault();

        }
    }
}
