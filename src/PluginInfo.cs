/*
 * Captures a read-only snapshot of a plugin's description, its name, description, concrete type
 * and full-screen flag, from any one of three plugin interfaces. Each constructor rejects null and
 * then copies values from its interface through a private helper; the snapshot does not keep a
 * reference to the plugin itself.
 */
using System;
using TitlePluginsInterfaces;
using TitlePluginsInterfaces.Interfaces;

namespace BraleLin
{
    public class PluginInfo
    {
        public bool FullScreenTitle { get; private set; }

        public string Name { get; private set; }
        public string Description { get; private set; }

        /// <summary>
        /// The runtime type of the plugin object, not the interface it was passed as.
        /// </summary>
        public Type PluginType { get; private set; }

        public PluginInfo(ITitlePlugin plugin)
        {
            if (plugin == null)
            {
                throw new ArgumentNullException("plugin");
            }

            FromITitlePlugin(plugin);
        }

        public PluginInfo(ITitlePluginExt plugin)
        {
            if (plugin == null)
            {
                throw new ArgumentNullException("plugin");
            }

            FromITitlePluginExt(plugin);
        }

        public PluginInfo(ITitleViewPlugin plugin)
        {
            if (plugin == null)
            {
                throw new ArgumentNullException("plugin");
            }

            FromITitleViewPlugin(plugin);
        }

        private void FromITitlePlugin(ITitlePlugin plugin)
        {
            PluginType = plugin.GetType();

            FullScreenTitle = plugin.FullScreenTitle;
            Name = plugin.Name;
            Description = plugin.Description;
        }

        private void FromITitlePluginExt(ITitlePluginExt plugin)
        {
            PluginType = plugin.GetType();

            FullScreenTitle = plugin.FullScreenTitle;
            Name = plugin.Name;
            Description = plugin.Description;
        }

        /// <summary>
        /// The view plugin interface supplies no full-screen flag here, so FullScreenTitle keeps
        /// its default of false.
        /// </summary>
        private void FromITitleViewPlugin(ITitleViewPlugin plugin)
        {
            PluginType = plugin.GetType();

            Name = plugin.Name;
            Description = plugin.Description;
        }

        public override string ToString()
        {
            // Anything that formats this object as text shows the plugin name, or an empty string
            // if Name is null.
            return Name;
        }
    }
}
