/*
 * The view plug-in version of the plug-ins configuration dialog. Apart from the title and the Add
 * action, its behaviour comes from PluginsConfigViewModel.
 */
using System.Linq;
using Catel.MVVM;
using BraleLin.Models;

namespace BraleLin.ViewModels
{
    /// <summary>
    /// ViewPluginsConfigViewModel class.
    /// </summary>
    internal class ViewPluginsConfigViewModel
        : PluginsConfigViewModel<ViewPluginModel, ViewPluginConfigViewModel>
    {
        public ViewPluginsConfigViewModel(PluginModelRepository pluginModelRepo, IViewModelFactory vmFactory,
            PluginTabAssociator associator, PluginModelBuilder modelBuilder)
            : base(pluginModelRepo, vmFactory, associator, modelBuilder)
        {
        }

        public override string Title
        {
            get { return "View plug-ins config"; }
        }

        protected override void OnAddExecute()
        {
            // Counted before the add. A count of 0 means the new model is the only view plug-in,
            // and SelectFirstItem then picks it. With, say, 2 already present, the selection is
            // left as it was.
            int viewPluginModelsCount = ModelRepo.Models.OfType<ViewPluginModel>().Count();

            ModelRepo.AddModel(ModelBuilder.CreateViewPluginModel());

            if (viewPluginModelsCount == 0) // first element is auto selected when added
            {
                SelectFirstItem();
            }
        }
    }
}
