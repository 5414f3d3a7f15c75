/*
 * Finds which existing item already uses a given shortcut key, looking first at title plugin
 * models and then at special buttons.
 */
using Catel;
using System.Linq;
using TitlePluginsInterfaces;

namespace BraleLin.Models
{
    class ShortCutsCombiner
    {
        private PluginModelRepository _pluginModelRepo;
        private SpecialButtonsRepository _specBtnsRepo;

        public ShortCutsCombiner(PluginModelRepository pluginModelRepo, SpecialButtonsRepository specBtnsRepo)
        {
            Argument.IsNotNull(nameof(pluginModelRepo), pluginModelRepo);
            Argument.IsNotNull(nameof(specBtnsRepo), specBtnsRepo);
            _pluginModelRepo = pluginModelRepo;
            _specBtnsRepo = specBtnsRepo;
        }

        /// <summary>
        /// Returns the first matching title plugin's name, else the first matching button's name,
        /// or null when nothing uses the key.
        /// </summary>
        public string GetExistingSource(ShortCutKey key)
        {
            var titlePlugin = _pluginModelRepo.Models.OfType<TitlePluginModel>().FirstOrDefault(p => p.ShortCut == key);
            if (titlePlugin != null)
            {
                return titlePlugin.Name;
            }
            return _specBtnsRepo.SpecialButtons.FirstOrDefault(b => b.ShortCut == key)?.Name;
        }
    }
}
