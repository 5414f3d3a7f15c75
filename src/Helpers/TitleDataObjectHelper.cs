using System.Linq;
using BraleLin.Models;
using TitlePluginsInterfaces;

namespace BraleLin.Helpers
{
    internal static class TitleDataObjectHelper
    {
        /// <summary>
        /// Links the plug-ins shown on a tab as MainWindow links its buttons and
        /// canvases: old links are cleared, then title plug-ins that use a data object get the view
        /// plug-ins that are one, and plug-ins that use general data objects get the others.
        /// </summary>
        public static void ConnectPlugins(PluginModelRepository pluginModelRepo, PluginTabAssociator associator)
        {
            foreach (var viewPlugin in pluginModelRepo.Models.OfType<ViewPluginModel>().Select(m => m.ViewPlugin))
            {
                (viewPlugin as ITitleDataObject)?.UnregisterAllTypes();
                (viewPlugin as IGeneralDataObject)?.RemoveFromAllUsers();
            }

            var shown = pluginModelRepo.Models.Where(associator.IsAssociatedWithAny).ToList();
            var viewPlugins = shown.OfType<ViewPluginModel>().Select(m => m.ViewPlugin).Where(p => p != null).ToList();
            var titlePlugins = shown.OfType<TitlePluginModel>().Select(m => m.TitlePlugin).Where(p => p != null).ToList();

            var dataObject = viewPlugins.OfType<ITitleDataObject>().FirstOrDefault();
            if (dataObject != null)
            {
                foreach (var user in titlePlugins.OfType<ITitleDataObjectUser>())
                {
                    user.SetDataObject(dataObject); // only one data object per user is supported
                }
            }

            foreach (var user in titlePlugins.Cast<object>().Concat(viewPlugins).OfType<IGeneralDataObjectUser>())
            {
                foreach (var generalObject in viewPlugins.OfType<IGeneralDataObject>().Where(o => !ReferenceEquals(o, user)))
                {
                    user.AddDataObject(generalObject);
                }
            }
        }
    }
}
