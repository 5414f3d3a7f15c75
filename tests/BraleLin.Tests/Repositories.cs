/*
 * Builds the model graph that the tests use: a PluginModelBuilder over one TitlePluginManager,
 * plugin and tab repositories, and an associator built over both. AddViewPlugin creates a view
 * plugin model and adds it to the plugin repository in one step.
 */
using BraleLin;
using BraleLin.Models;

namespace BraleLin.Tests
{
    /// <summary>
    /// The model graph as App registers it, without the WPF-typed parts.
    /// </summary>
    internal class Repositories
    {
        /// <summary>
        /// This field is static, so every Repositories instance, and so every test in the run, uses
        /// the same manager.
        /// </summary>
        internal static readonly TitlePluginManager PluginManager = new TitlePluginManager();

        public Repositories()
        {
            Builder = new PluginModelBuilder(PluginManager);
            Plugins = new PluginModelRepository(Builder);
            Tabs = new TabModelRepository();
            Associator = new PluginTabAssociator(Plugins, Tabs);
        }

        public PluginModelBuilder Builder { get; }
        public PluginModelRepository Plugins { get; }
        public TabModelRepository Tabs { get; }
        public PluginTabAssociator Associator { get; }

        public ViewPluginModel AddViewPlugin()
        {
            var model = Builder.CreateViewPluginModel();
            Plugins.AddModel(model);
            return model;
        }
    }
}
