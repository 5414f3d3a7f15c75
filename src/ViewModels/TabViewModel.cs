/*
 * Holds the content of one tab: the tab and grid models whose title and dimensions it mirrors, a
 * working/edit mode flag, and the list of elements shown in the tab. That list is built once in
 * the constructor from a creation context. It keeps only the animators and view plugins that the
 * associator links to this tab, wraps each in a decorator view model, and appends the preview, if
 * any, last.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Catel;
using Catel.IoC;
using Catel.Data;
using Catel.MVVM;
using BraleLin.Models;

namespace BraleLin.ViewModels
{
    /// <summary>
    /// TabViewModel class.
    /// </summary>
    internal class TabViewModel
        : Catel.MVVM.ViewModelBase
    {
        /// <summary>
        /// Exposed read-only through TabElements; it holds decorator view models and possibly the
        /// preview, hence the element type object.
        /// </summary>
        private readonly ObservableCollection<object> _tabElements = new ObservableCollection<object>();
        private PluginTabAssociator _associator;
        private IViewModelFactory _vmFactory;

        /// <summary>
        /// TabViewModel constructor.
        /// </summary>
        public TabViewModel(TabViewModelCreationContext creationContext, PluginTabAssociator associator, GridModel gridModel, 
            IViewModelFactory vmFactory)
        {
            Argument.IsNotNull("creationContext", creationContext);
            Argument.IsNotNull("associator", associator);
            Argument.IsNotNull(@"gridModel", gridModel);
            Argument.IsNotNull(@"vmFactory", vmFactory);

            GridModel = gridModel;

            TabModel = creationContext.TabModel;

            _associator = associator;

            _vmFactory = vmFactory;

            // Runs last because it reads TabModel, _associator and _vmFactory, all assigned above.
            FillTabElements(creationContext);
        }

        public static readonly PropertyData TabModelProperty = RegisterProperty(nameof(TabModel), typeof (TabModel), null, isModelProperty: true);

        /// <summary>
        /// Tab
        /// </summary>
        [Model]
        public TabModel TabModel
        {
            get
            {
                return GetValue<TabModel>(TabModelProperty); 
            }
            private set
            {
                SetValue(TabModelProperty, value);
            }
        }

        public static readonly PropertyData GridModelProperty =
            RegisterProperty(nameof (GridModel), typeof (GridModel), isModelProperty: true);

        /// <summary>
        /// Grid
        /// </summary>
        [Model]
        public GridModel GridModel
        {
            get
            {
                return GetValue<GridModel>(GridModelProperty);
            }
            private set
            {
                SetValue(GridModelProperty, value);
            }
        }


        /// <summary>
        /// Mapped onto GridModel's RowsCount by the ViewModelToModel attribute, so the value comes
        /// from the grid model; the private setter keeps the view from changing it.
        /// </summary>
        public static readonly PropertyData RowsCountProperty =
            RegisterProperty(nameof (RowsCount), typeof (int), isModelProperty: true);

        /// <summary>
        /// RowsCount
        /// </summary>
        [ViewModelToModel(nameof (GridModel))]
        public int RowsCount
        {
            get
            {
                return GetValue<int>(RowsCountProperty);
            }
            private set
            {
                SetValue(RowsCountProperty, value);
            }
        }

        /// <summary>
        /// Unlike RowsCount this has a public setter, so the view can change the column count,
        /// which is written through to GridModel.
        /// </summary>
        public static readonly PropertyData ColumnsCountProperty =
            RegisterProperty(nameof (ColumnsCount), typeof (int), isModelProperty: true);

        /// <summary>
        /// ColumnsCount
        /// </summary>
        [ViewModelToModel(nameof (GridModel))]
        public int ColumnsCount
        {
            get
            {
                return GetValue<int>(ColumnsCountProperty);
            }
            set
            {
                SetValue(ColumnsCountProperty, value);
            }
        }

        /// <summary>
        /// Mapped onto TabModel's Title property rather than onto a property with its own name.
        /// </summary>
        public static readonly PropertyData TabTitleProperty =
            RegisterProperty(nameof (TabTitle), typeof (string), isModelProperty: true);

        /// <summary>
        /// TabTitle
        /// </summary>
        [ViewModelToModel(nameof (TabModel), "Title")]
        public string TabTitle
        {
            get
            {
                return GetValue<string>(TabTitleProperty);
            }
            private set
            {
                SetValue(TabTitleProperty, value);
            }
        }

        /// <summary>
        /// Not mapped to any model; GotoWorkingMode and GotoEditMode are the methods here that
        /// switch it.
        /// </summary>
        public static readonly PropertyData InWorkingModeProperty =
            RegisterProperty(nameof (InWorkingMode), typeof (bool), isModelProperty: true);

        public bool InWorkingMode
        {
            get
            {
                return GetValue<bool>(InWorkingModeProperty);
            }
            set
            {
                SetValue(InWorkingModeProperty, value);
            }
        }

        public IReadOnlyCollection<object> TabElements
        {
            get { return _tabElements; }
        }
        
        public void GotoWorkingMode()
        {
            InWorkingMode = true;
        }

        public void GotoEditMode()
        {
            InWorkingMode = false;
        }

        private void FillTabElements(TabViewModelCreationContext creationContext)
        {
            // Clearing first keeps a repeated call from adding the same elements twice.
            _tabElements.Clear();

            // The plugin models linked to this tab; only context entries whose PluginModel is in
            // this list become tab elements.
            List<PluginModelBase> plugins = _associator.GetAssociatedPlugins(TabModel);

            // For example, if the tab is linked to plugin models A and B and the context holds
            // animators for A and C, only the animator for A is wrapped and added.
            foreach (AnimatorViewModel animator in creationContext.Animators
                .Where(a => plugins.Contains(a.PluginModel)))
            {
                // Each decorator is created with a tuple of the animator and the associator's
                // per-tab model for that plugin and this tab.
                _tabElements.Add(_vmFactory.CreateViewModel<AnimatorTabDecoratorViewModel>(Tuple.Create(
                    animator,
                    _associator.GetPluginTabModel(animator.PluginModel, TabModel))));
            }

            // View plugins are added after all animators, so the element order is animators, then
            // view plugins, then the preview.
            foreach (ViewPluginViewModel plugin in creationContext.ViewPlugins
                .Where(a => plugins.Contains(a.PluginModel)))
            {
                _tabElements.Add(_vmFactory.CreateViewModel<ViewPluginTabDecoratorViewModel>(Tuple.Create(
                    plugin,
                    _associator.GetPluginTabModel(plugin.PluginModel, TabModel))));
            }

            // The preview is optional in the context; when present it is added as it is, with no
            // decorator and no association check.
            if (creationContext.Preview != null)
            {
                _tabElements.Add(creationContext.Preview);
            }
        }
    }
}
