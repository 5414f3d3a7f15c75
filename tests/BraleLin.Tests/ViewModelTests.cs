/*
 * Exercises the configuration view models against shared models. Each test gets its own
 * repositories, grid and preview model, plus a view-model factory whose locator returns exactly
 * those instances. The tests check four behaviours. Edits in a dialog reach the model at once.
 * Cancel restores the state at the moment the dialog was opened. Save makes the edited value the
 * state that a later cancel returns to. Plug-in placement view models create, remove and copy tab
 * associations.
 */
using System.Linq;
using System.Threading.Tasks;
using BraleLin.Models;
using BraleLin.ViewModels;
using Catel.IoC;
using Catel.MVVM;
using Xunit;

namespace BraleLin.Tests
{
    public class ViewModelTests
    {
        /// <summary>
        /// xUnit builds a new instance of the test class for each test, so these fields start fresh
        /// every time.
        /// </summary>
        private readonly Repositories _repos = new Repositories();
        private readonly GridModel _grid = new GridModel();
        private readonly PreviewModel _preview = new PreviewModel();
        private readonly IViewModelFactory _factory;

        public ViewModelTests()
        {
            // Each registration hands back the field itself rather than a new object, so
            // assertions inspect the very models the view models edit.
            var locator = new ServiceLocator();
            locator.RegisterType(typeof(TabModelRepository), l => _repos.Tabs);
            locator.RegisterType(typeof(PluginTabAssociator), l => _repos.Associator);
            locator.RegisterType(typeof(GridModel), l => _grid);
            locator.RegisterType(typeof(PreviewModel), l => _preview);
            _factory = locator.ResolveType<IViewModelFactory>();
        }

        [Fact]
        public async Task TabsDialog_AddingATabCopiesTheSelectedTabsPlacementsAndCancelDropsIt()
        {
            var plugin = _repos.AddViewPlugin();
            var first = _repos.Tabs.AddModel();
            // Placing the plug-in at row 3 on the first tab lets the test see whether a newly
            // added tab copies the selected tab's placements.
            _repos.Associator.GetPluginTabModel(plugin, first).Row = 3;
            var viewModel = _factory.CreateViewModel<TabConfigViewModel>(null);
            Assert.Same(first, viewModel.SelectedTab);

            viewModel.AddTabCommand.Execute();

            var added = _repos.Tabs.Models.Last();
            Assert.Equal(3, _repos.Associator.GetPluginTabModel(plugin, added).Row);

            // Cancel must report success, remove the added tab, and leave no placement for the
            // plug-in on that tab.
            Assert.True(await viewModel.CancelViewModelAsync());
            Assert.Equal(new[] { first.Id }, _repos.Tabs.Models.Select(t => t.Id));
            Assert.Null(_repos.Associator.GetPluginTabModel(plugin, added));
        }

        [Fact]
        public async Task TabsDialog_CancelReturnsToTheTabsItWasOpenedWithAndTheirPlacements()
        {
            // A dialog opened and cancelled on the empty repository comes first. The test then
            // shows that a later cancel returns to the tabs present when the second dialog opened,
            // not to this earlier, empty state.
            await _factory.CreateViewModel<TabConfigViewModel>(null).CancelViewModelAsync();
            var plugin = _repos.AddViewPlugin();
            var loaded = _repos.Tabs.AddModel();
            _repos.Associator.GetPluginTabModel(plugin, loaded).Row = 2;

            var viewModel = _factory.CreateViewModel<TabConfigViewModel>(null);
            // Removing a tab and then cancelling must bring back the loaded tab along with its row
            // 2 placement.
            viewModel.RemoveTabCommand.Execute();
            await viewModel.CancelViewModelAsync();

            Assert.Equal(new[] { loaded.Id }, _repos.Tabs.Models.Select(t => t.Id));
            Assert.Equal(2, _repos.Associator.GetPluginTabModel(plugin, loaded).Row);
        }

        [Fact]
        public async Task GridDialog_WritesThroughToTheGridAndCancelRestoresIt()
        {
            var viewModel = _factory.CreateViewModel<GridConfigViewModel>(null);

            // Setting rows to 4 and columns to 2 reaches the grid before any save. Cancel then
            // brings both back to 1, the values the grid had when the dialog opened, and the view
            // model shows that value too.
            viewModel.RowsCount = 4;
            viewModel.ColumnsCount = 2;
            Assert.Equal((4, 2), (_grid.RowsCount, _grid.ColumnsCount));

            await viewModel.CancelViewModelAsync();
            Assert.Equal((1, 1), (_grid.RowsCount, _grid.ColumnsCount));
            Assert.Equal(1, viewModel.RowsCount);
        }

        [Fact]
        public async Task GridDialog_ASavedValueIsWhatALaterCancelReturnsTo()
        {
            var saved = _factory.CreateViewModel<GridConfigViewModel>(null);
            saved.RowsCount = 4;
            // Saving at 4 sets the new baseline. The second dialog sets 7 and cancels, so the grid
            // returns to 4 rather than to its starting value.
            await saved.SaveViewModelAsync();

            var cancelled = _factory.CreateViewModel<GridConfigViewModel>(null);
            cancelled.RowsCount = 7;
            await cancelled.CancelViewModelAsync();

            Assert.Equal(4, _grid.RowsCount);
        }

        [Fact]
        public async Task PreviewDialog_KeepsItsValuesOnOkAndRestoresThemOnCancel()
        {
            var saved = _factory.CreateViewModel<PreviewConfigViewModel>(null);
            saved.ShowPreview = true;
            saved.Row = 2;
            saved.ColumnSpan = 3;
            await saved.SaveViewModelAsync();

            var cancelled = _factory.CreateViewModel<PreviewConfigViewModel>(null);
            cancelled.ShowPreview = false;
            cancelled.Row = 5;
            // The cancelled dialog changed ShowPreview and Row only. The saved values true, 2 and
            // 3 must all remain.
            await cancelled.CancelViewModelAsync();

            Assert.Equal((true, 2, 3), (_preview.ShowPreview, _preview.Row, _preview.ColumnSpan));
        }

        [Fact]
        public void TabPlacement_ShowsOrHidesThePluginOnATabAndCopiesItsCellToAllTabs()
        {
            var plugin = _repos.AddViewPlugin();
            var first = _repos.Tabs.AddModel();
            var second = _repos.Tabs.AddModel();
            // The context is a tuple of the plug-in, cast to its base type, and the tab.
            var onFirst = _factory.CreateViewModel<PluginTabAssociationViewModel>(System.Tuple.Create((PluginModelBase)plugin, first));
            var onSecond = _factory.CreateViewModel<PluginTabAssociationViewModel>(System.Tuple.Create((PluginModelBase)plugin, second));

            // Unassociating the second tab before copying checks that copying placements does not
            // associate the plug-in again.
            onSecond.IsAssociated = false;
            onFirst.Row = 2;
            onFirst.ColumnSpan = 3;
            onFirst.CopyToAllTabsCommand.Execute();

            // After the copy, the second tab still lists no plug-ins. Yet its placement holds row
            // 2 and span 3, and GetPluginTabModel still returns that placement.
            Assert.Empty(_repos.Associator.GetAssociatedPlugins(second));
            Assert.Equal((2, 3, false), (onSecond.Row, onSecond.ColumnSpan, onSecond.IsAssociated));
            Assert.Equal(2, _repos.Associator.GetPluginTabModel(plugin, second).Row);
        }

        [Fact]
        public void TabPlacement_AssociatesAPluginThatHasNoPlaceOnTheTabYet()
        {
            var tab = _repos.Tabs.AddModel();
            var plugin = _repos.AddViewPlugin();
            // Removing the association first gives a plug-in with no placement on the tab, so
            // IsAssociated starts out false.
            _repos.Associator.RemoveAssociation(plugin, tab);
            var placement = _factory.CreateViewModel<PluginTabAssociationViewModel>(System.Tuple.Create((PluginModelBase)plugin, tab));
            Assert.False(placement.IsAssociated);

            // Turning the association on must add the plug-in to the tab, so the following Column
            // change lands on the new placement.
            placement.IsAssociated = true;
            placement.Column = 1;

            Assert.Equal(new PluginModelBase[] { plugin }, _repos.Associator.GetAssociatedPlugins(tab));
            Assert.Equal(1, _repos.Associator.GetPluginTabModel(plugin, tab).Column);
        }

        [Fact]
        public void ModelChanges_ReachTheViewModel()
        {
            var viewModel = _factory.CreateViewModel<GridConfigViewModel>(null);

            // The grid is changed directly, not through the view model, to check that the view
            // model follows changes made to its model.
            _grid.ColumnsCount = 6;

            Assert.Equal(6, viewModel.ColumnsCount);
        }

        [Fact]
        public void Factory_HandsTheContextToTheConstructorThatTakesIt()
        {
            var plugin = _repos.AddViewPlugin();
            var tab = _repos.Tabs.AddModel();
            var placement = _repos.Associator.GetPluginTabModel(plugin, tab);
            placement.Column = 2;

            // The factory gets a tuple of the plug-in and its placement. The decorator is expected
            // to expose the plug-in as its ViewModel and to take column 2 from the placement.
            var decorator = _factory.CreateViewModel<TabDecoratorViewModel<ViewPluginModel>>(System.Tuple.Create(plugin, placement));

            Assert.Same(plugin, decorator.ViewModel);
            Assert.Equal(2, decorator.Column);
        }
    }
}
