/*
 * Edits one ViewPluginModel in the view plug-ins dialog. AvailablePlugins lists the plug-ins the
 * model's TitlePluginMgr offers, and SelectedPlugin is matched to the current ViewPlugin by name.
 * Picking another name has the manager create a new plug-in instance, which becomes ViewPlugin and
 * is mapped onto the model. Tabs holds one PluginTabAssociationViewModel per tab known at
 * construction, so later changes to the tab repository do not show in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Catel;
using Catel.Data;
using Catel.MVVM;
using Catel.Windows;
using BraleLin.Models;
using TitlePluginsInterfaces;

namespace BraleLin.ViewModels
{
    /// <summary>
    /// One view plug-in in the view plug-ins dialog: which plug-in it is, its settings and its
    /// place on each tab.
    /// </summary>
    internal class ViewPluginConfigViewModel : ViewModelBase
    {
        public ViewPluginConfigViewModel(ViewPluginModel model, IViewModelFactory vmFactory, TabModelRepository tabModelRepo)
        {
            Argument.IsNotNull(nameof(model), model);
            Argument.IsNotNull(nameof(vmFactory), vmFactory);
            Argument.IsNotNull(nameof(tabModelRepo), tabModelRepo);

            Model = model;
            AvailablePlugins = model.TitlePluginMgr.ViewPlugins;
            // Each tab is paired with this model as a (PluginModelBase, TabModel) tuple, the
            // creation context that PluginTabAssociationViewModel's constructor unpacks. ToList
            // fixes the list at this moment.
            Tabs = tabModelRepo.Models
                .Select(t => vmFactory.CreateViewModel<PluginTabAssociationViewModel>(Tuple.Create((PluginModelBase)model, t)))
                .ToList();
            // The settings dialog can open only once a plug-in instance is chosen.
            ShowPluginConfigCommand = new Command(OnShowPluginConfigExecute, () => ViewPlugin != null);
        }

        public static readonly PropertyData ModelProperty = RegisterProperty(nameof(Model), typeof(ViewPluginModel));

        [Model(SupportIEditableObject = false)]
        public ViewPluginModel Model
        {
            get { return GetValue<ViewPluginModel>(ModelProperty); }
            private set { SetValue(ModelProperty, value); }
        }

        public static readonly PropertyData ViewPluginProperty = RegisterProperty(nameof(ViewPlugin), typeof(ITitleViewPlugin));

        [ViewModelToModel(nameof(Model))]
        public ITitleViewPlugin ViewPlugin
        {
            get { return GetValue<ITitleViewPlugin>(ViewPluginProperty); }
            set { SetValue(ViewPluginProperty, value); }
        }

        public IReadOnlyList<PluginInfo> AvailablePlugins { get; }

        /// <summary>
        /// Choosing another plug-in creates a new instance of it.
        /// </summary>
        public PluginInfo SelectedPlugin
        {
            // Gives null when no plug-in is chosen or when no available plug-in has the chosen
            // one's name.
            get { return AvailablePlugins.FirstOrDefault(p => p.Name == ViewPlugin?.Name); }
            set
            {
                // A null value is ignored, and so is re-picking the current plug-in's name. For
                // example, choosing the name already in use keeps the existing instance and its
                // settings instead of creating a fresh one.
                if (value != null && value.Name != ViewPlugin?.Name)
                {
                    Model.TitlePluginMgr.CreateViewPlugin(value.Name, out ITitleViewPlugin viewPlugin);
                    ViewPlugin = viewPlugin;
                    // SelectedPlugin is computed from ViewPlugin, so its change is raised by hand.
                    RaisePropertyChanged(nameof(SelectedPlugin));
                }
            }
        }

        public IReadOnlyCollection<PluginTabAssociationViewModel> Tabs { get; }

        public Command ShowPluginConfigCommand { get; private set; }

        private void OnShowPluginConfigExecute()
        {
            // The plug-in shows its own settings dialog, owned by the application's active window.
            ViewPlugin.ShowConfigDialog(Application.Current.GetActiveWindow(), out bool ok);
        }
    }
}
