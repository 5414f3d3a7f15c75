/*
 * Wraps any view model together with the PluginTabModel that holds its placement on a tab grid.
 * Catel maps Row, RowSpan, Column and ColumnSpan to the same-named properties of PluginTabModel,
 * so edits here reach that model and the wrapped view model is left untouched. Both parts arrive
 * in one Tuple creation context.
 */
using BraleLin.Models;
using Catel;
using Catel.Data;
using Catel.IoC;
using Catel.MVVM;
using TitlePluginsInterfaces;
using System;

namespace BraleLin.ViewModels
{
    internal class TabDecoratorViewModel<T> : ViewModelBase
        where T : class
    {
        public static readonly PropertyData ViewModelProperty
            = RegisterProperty(nameof(ViewModel), typeof(T));
        public static readonly PropertyData PluginTabModelProperty
            = RegisterProperty(nameof(PluginTabModel), typeof(PluginTabModel));
        public static readonly PropertyData RowProperty
            = RegisterProperty(nameof(Row), typeof(int));
        public static readonly PropertyData RowSpanProperty
            = RegisterProperty(nameof(RowSpan), typeof(int));
        public static readonly PropertyData ColumnProperty
            = RegisterProperty(nameof(Column), typeof(int));
        public static readonly PropertyData ColumnSpanProperty
            = RegisterProperty(nameof(ColumnSpan), typeof(int));

        public T ViewModel
        {
            get { return GetValue<T>(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        [Model]
        public PluginTabModel PluginTabModel
        {
            get { return GetValue<PluginTabModel>(PluginTabModelProperty); }
            private set { SetValue(PluginTabModelProperty, value); }
        }

        /// <summary>
        /// Maps to PluginTabModel.Row through Catel's view-model-to-model binding. The other
        /// placement properties below follow the same pattern.
        /// </summary>
        [ViewModelToModel("PluginTabModel")]
        public int Row
        {
            get { return GetValue<int>(RowProperty); }
            set { SetValue(RowProperty, value); }
        }

        [ViewModelToModel("PluginTabModel")]
        public int RowSpan
        {
            get { return GetValue<int>(RowSpanProperty); }
            set { SetValue(RowSpanProperty, value); }
        }

        [ViewModelToModel("PluginTabModel")]
        public int Column
        {
            get { return GetValue<int>(ColumnProperty); }
            set { SetValue(ColumnProperty, value); }
        }

        [ViewModelToModel("PluginTabModel")]
        public int ColumnSpan
        {
            get { return GetValue<int>(ColumnSpanProperty); }
            set { SetValue(ColumnSpanProperty, value); }
        }


        /// <summary>
        /// A null tuple makes both items null, so the argument checks below reject it just as they
        /// reject a null item.
        /// </summary>
        public TabDecoratorViewModel(Tuple<T, PluginTabModel> creationContext)
        {
            var viewModel = creationContext?.Item1;
            var pluginTabModel = creationContext?.Item2;
            Argument.IsNotNull(nameof(viewModel), viewModel);
            Argument.IsNotNull(nameof(pluginTabModel), pluginTabModel);

            ViewModel = viewModel;
            PluginTabModel = pluginTabModel;
        }
    }
}
