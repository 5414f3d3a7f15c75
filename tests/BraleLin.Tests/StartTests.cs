/*
 * Runs two start-up tests. The first puts a file that is not an assembly into a new temporary
 * folder and makes that folder the current directory while a TitlePluginManager is built. It then
 * reads the logger's file and expects a failure line for that plug-in. The second builds
 * repositories, a 2 by 3 grid and a service locator, then creates a TabViewModel. It checks that
 * only the enabled plug-in appears on the tab, at the cell its placement gives.
 */
using System;
using System.IO;
using System.Linq;
using BraleLin.Log;
using BraleLin.Models;
using BraleLin.ViewModels;
using Catel.IoC;
using Catel.MVVM;
using Xunit;

namespace BraleLin.Tests
{
    public class StartTests
    {
        [Fact]
        public void PluginLoadFailure_IsWrittenToTheLogFile()
        {
            var pluginFolder = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(pluginFolder, "Broken.dll"), "not an assembly");
            var currentDirectory = Environment.CurrentDirectory;
            string log;
            using (var logger = new Logger())
            {
                try
                {
                    // The finally block restores the previous current directory even if
                    // construction throws, so later tests do not run from the temporary folder.
                    Environment.CurrentDirectory = pluginFolder;
                    new TitlePluginManager(logger);
                }
                finally
                {
                    Environment.CurrentDirectory = currentDirectory;
                }

                // The logger is still open inside its using block, so the file is opened with
                // FileShare.ReadWrite to allow reading alongside the logger's own handle.
                using (var reader = new StreamReader(new FileStream(Logger.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    log = reader.ReadToEnd();
                }
            }

            // Last takes the final matching line in case the log holds more than one.
            var line = log.Split('\n').Last(l => l.Contains("Unable to load plug-in 'Broken'"));
            // The pattern requires the line to start with a non-space prefix, then " : ", then the
            // message itself.
            Assert.Matches(@"^\S.* : Unable to load plug-in 'Broken'\.", line);
        }

        [Fact]
        public void Tab_LaysOutTheViewPluginsShownOnItAtTheirCells()
        {
            var repos = new Repositories();
            var grid = new GridModel { RowsCount = 2, ColumnsCount = 3 };
            var shown = repos.AddViewPlugin();
            var hidden = repos.AddViewPlugin();
            var tab = repos.Tabs.AddModel();
            // Only this placement is changed, to column 2. Its row stays at the default, which the
            // last assertion expects to be 0.
            repos.Associator.GetPluginTabModel(shown, tab).Column = 2;
            // Disabling the second plug-in's placement should keep it off the tab entirely.
            repos.Associator.GetPluginTabModel(hidden, tab).Disabled = true;
            var locator = new ServiceLocator();
            // Both registrations return the test's own instances, so the view models read the same
            // associator and grid that the test configured.
            locator.RegisterType(typeof(PluginTabAssociator), l => repos.Associator);
            locator.RegisterType(typeof(GridModel), l => grid);
            var factory = locator.ResolveType<IViewModelFactory>();
            var viewPlugins = repos.Plugins.Models.OfType<ViewPluginModel>()
                .Select(m => factory.CreateViewModel<ViewPluginViewModel>(m)).ToList();

            var tabViewModel = factory.CreateViewModel<TabViewModel>(
                new TabViewModelCreationContext(tab, new AnimatorViewModel[0], viewPlugins, null));

            // Exactly one tab element must come back, and it must be a decorator wrapping the
            // shown plug-in.
            var element = Assert.IsType<ViewPluginTabDecoratorViewModel>(Assert.Single(tabViewModel.TabElements));
            Assert.Same(shown, element.ViewModel.PluginModel);
            // The title is expected to be "Tab1". The row and column counts are expected to come
            // from the grid: 2 rows and 3 columns.
            Assert.Equal((0, 2, "Tab1", 2, 3), (element.Row, element.Column, tabViewModel.TabTitle, tabViewModel.RowsCount, tabViewModel.ColumnsCount));
        }
    }
}
