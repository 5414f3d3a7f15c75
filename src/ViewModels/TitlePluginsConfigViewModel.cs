/*
 * Concrete configuration list for title plugins: it fixes the window title and adds new title
 * plugin models with a numbered default name.
 */
using System.Linq;
using Catel.MVVM;
using BraleLin.Models;

namespace BraleLin.ViewModels
{
    /// <summary>
    /// TitlePluginsConfigViewModel class.
    /// </summary>
    internal class TitlePluginsConfigViewModel
        : PluginsConfigViewModel<TitlePluginModel, TitlePluginConfigViewModel>
    {
        /// <summary>
        /// TitlePluginsConfigViewModel constructor.
        /// </summary>
        public TitlePluginsConfigViewModel(PluginModelRepository titlePluginModelRepo, IViewModelFactory vmFactory,
            PluginTabAssociator associator, PluginModelBuilder modelBuilder)
            : base(titlePluginModelRepo, vmFactory, associator, modelBuilder)
        {
        }

        public override string Title
        {
            get { return "Title plug-ins config"; }
        }

        protected override void OnAddExecute()
        {
            TitlePluginModel model = ModelBuilder.CreateTitlePluginModel();

            // Counted before the add, so the new name's number is one more than the number of
            // existing title plugin models; for example, two existing models give "DefaultName3".
            int titlePluginModelsCount = ModelRepo.Models.OfType<TitlePluginModel>().Count();

            model.Name = $"DefaultName{titlePluginModelsCount + 1}";

            ModelRepo.AddModel(model);

            // If none existed, the new model is the only item in the filtered view, and selecting
            // the first item selects it and builds its config view model.
            if (titlePluginModelsCount == 0) // first element is auto selected when added
            {
                SelectFirstItem();
            }
        }
    }
}
