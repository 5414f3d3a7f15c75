/*
 * Tests the model layer through a fresh Repositories graph in each test: plugin and tab
 * repositories, the plugin–tab associator, edits undone with BeginEdit and CancelEdit, XML save
 * and load, and the plugin group list. Tests share state only through the static plugin manager
 * that Repositories holds. Loaded models are new objects, so the tests match them by Id. Save and
 * load use the same root element, in the same order: plugins, tabs, then associator.
 */
using System;
using System.Linq;
using System.Xml;
using BraleLin.Models;
using Xunit;

namespace BraleLin.Tests
{
    public class ModelTests
    {
        [Fact]
        public void TabConfiguration_AddingATabAssociatesEveryPluginAndRemovingItDropsThem()
        {
            var repos = new Repositories();
            var first = repos.AddViewPlugin();
            var second = repos.AddViewPlugin();

            var tab = repos.Tabs.AddModel();

            Assert.Equal("Tab1", tab.Title);
            Assert.True(repos.Associator.IsAssociated(first, tab));
            Assert.Equal(new PluginModelBase[] { first, second }, repos.Associator.GetAssociatedPlugins(tab));

            repos.Tabs.RemoveModel(tab);

            Assert.False(repos.Associator.IsAssociated(first, tab));
            Assert.False(repos.Associator.IsAssociatedWithAny(second));
        }

        [Fact]
        public void TabRepository_CancelEditRestoresTheTabList()
        {
            var repos = new Repositories();
            var kept = repos.Tabs.AddModel();

            repos.Tabs.BeginEdit();
            repos.Tabs.AddModel();
            repos.Tabs.RemoveModel(kept);
            repos.Tabs.CancelEdit();

            Assert.Equal(new[] { kept.Id }, repos.Tabs.Models.Select(t => t.Id));
        }

        [Fact]
        public void Layout_SurvivesSaveAndLoadOfTheRepositories()
        {
            var repos = new Repositories();
            var plugin = repos.AddViewPlugin();
            var hidden = repos.AddViewPlugin();
            var tab = repos.Tabs.AddModel();
            tab.Title = "Sport";
            var placement = repos.Associator.GetPluginTabModel(plugin, tab);
            placement.Row = 2;
            placement.Column = 1;
            placement.RowSpan = 3;
            placement.ColumnSpan = 2;
            repos.Associator.GetPluginTabModel(hidden, tab).Disabled = true;

            // All three repositories write into this one Configuration element.
            var doc = new XmlDocument();
            var root = doc.CreateElement("Configuration");
            doc.AppendChild(root);
            repos.Plugins.Save(root);
            repos.Tabs.Save(root);
            repos.Associator.Save(root);

            var loaded = new Repositories();
            loaded.Plugins.Load(root);
            loaded.Tabs.Load(root);
            loaded.Associator.Load(root);

            // Single() also checks that loading produced exactly one tab.
            var loadedTab = loaded.Tabs.Models.Single();
            Assert.Equal("Sport", loadedTab.Title);
            Assert.Equal(tab.Id, loadedTab.Id);
            var loadedPlugin = loaded.Plugins.Models.First(m => m.Id == plugin.Id);
            var loadedPlacement = loaded.Associator.GetPluginTabModel(loadedPlugin, loadedTab);
            Assert.Equal((2, 1, 3, 2), (loadedPlacement.Row, loadedPlacement.Column, loadedPlacement.RowSpan, loadedPlacement.ColumnSpan));
            // Only the first plugin is expected here, so a placement marked Disabled does not
            // count as an association once it has been loaded.
            Assert.Equal(new[] { loadedPlugin }, loaded.Associator.GetAssociatedPlugins(loadedTab));
        }

        [Fact]
        public void Load_OfAnElementWithoutItsChildLeavesTheRepositoriesEmpty()
        {
            var repos = new Repositories();
            repos.AddViewPlugin();
            repos.Tabs.AddModel();
            var empty = new XmlDocument().CreateElement("Configuration");

            repos.Plugins.Load(empty);
            repos.Tabs.Load(empty);
            repos.Associator.Load(empty);

            Assert.Empty(repos.Plugins.Models);
            Assert.Empty(repos.Tabs.Models);
            Assert.Empty(repos.Associator.Associations);
        }

        [Fact]
        public void PluginGroups_NeedAPositiveCountAndStartWithTheDefaultGroup()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => new PluginGroupRepository(0));

            var groups = new PluginGroupRepository().Groups;

            Assert.Equal(new[] { PluginGroup.DefaultGroup, PluginGroup.Group1, PluginGroup.Group2, PluginGroup.Group3 }, groups);
            Assert.Equal("(Default)", groups.First().ToString());
        }

        [Fact]
        public void PluginRepository_RefusesASecondModelWithTheSameId()
        {
            var repos = new Repositories();
            var model = repos.AddViewPlugin();

            // The clone carries the same Id as the model it came from, so adding it while the
            // original is still present is expected to throw InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => repos.Plugins.AddModel((PluginModelBase)model.Clone()));
        }

        [Fact]
        public void PluginRepository_CancelEditBringsBackARemovedModel()
        {
            var repos = new Repositories();
            // An empty edit is cancelled first, and the add that follows must still work.
            repos.Plugins.BeginEdit();
            repos.Plugins.CancelEdit();
            var model = repos.AddViewPlugin();

            repos.Plugins.BeginEdit();
            repos.Plugins.RemoveModel(model);
            repos.Plugins.CancelEdit();

            Assert.Equal(new[] { model.Id }, repos.Plugins.Models.Select(m => m.Id));
        }

        [Fact]
        public void Associator_CopyToAllTabsCopiesThePlacementButNotTheDisabledFlag()
        {
            var repos = new Repositories();
            var plugin = repos.AddViewPlugin();
            var from = repos.Tabs.AddModel();
            var to = repos.Tabs.AddModel();
            var source = repos.Associator.GetPluginTabModel(plugin, from);
            source.Row = 4;
            source.ColumnSpan = 2;
            source.Disabled = true;

            repos.Associator.CopyToAllTab(plugin, from);

            var copy = repos.Associator.GetPluginTabModel(plugin, to);
            Assert.Equal((4, 2, false), (copy.Row, copy.ColumnSpan, copy.Disabled));
            Assert.True(repos.Associator.IsAssociatedWithAny(plugin));
        }
    }
}
