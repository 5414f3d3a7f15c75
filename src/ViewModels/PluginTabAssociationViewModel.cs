/*
 * Shows, for one plug-in and one tab, whether the plug-in appears on that tab and at which grid
 * cell and spans. The constructor takes a (plug-in model, tab model) pair and the
 * PluginTabAssociator, and asks the associator for the PluginTabModel that links the two. That
 * model may be null until an association exists. Row, Column, RowSpan and ColumnSpan are mapped by
 * Catel's ViewModelToModel onto that PluginTabModel. IsAssociated reads its Disabled flag, and
 * when first ticked it has the associator create the association.
 */
using System;
using BraleLin.Models;
using Catel;
using Catel.Data;
using Catel.MVVM;

namespace BraleLin.ViewModels
{
    /// <summary>
    /// Where a plug-in stands on one tab: shown there or not, and its cell and spans.
    /// </summary>
    internal class PluginTabAssociationViewModel : ViewModelBase
    {
        private readonly PluginModelBase _pluginModel;
        private readonly PluginTabAssociator _associator;

        public PluginTabAssociationViewModel(Tuple<PluginModelBase, TabModel> creationContext, PluginTabAssociator associator)
        {
            // The null-conditionals let a null creationContext reach the Argument checks below,
            // which throw ArgumentNullException naming the missing part, instead of a
            // NullReferenceException here.
            _pluginModel = creationContext?.Item1;
            TabModel = creationContext?.Item2;
            Argument.IsNotNull("pluginModel", _pluginModel);
            Argument.IsNotNull("tabModel", TabModel);
            Argument.IsNotNull(nameof(associator), associator);

            _associator = associator;
            // Can be null when this plug-in has no association with this tab yet. IsAssociated and
            // the copy command's can-execute both treat null as that case.
            PluginTabModel = _associator.GetPluginTabModel(_pluginModel, TabModel);
            // Sends this plug-in's placement on this tab to every tab through the associator. The
            // command can run only while PluginTabModel is not null.
            CopyToAllTabsCommand = new Command(() => _associator.CopyToAllTab(_pluginModel, TabModel), () => PluginTabModel != null);
        }

        public TabModel TabModel { get; }

        public string TabTitle => TabModel.Title;

        public static readonly PropertyData PluginTabModelProperty = RegisterProperty(nameof(PluginTabModel), typeof(PluginTabModel));

        [Model(SupportIEditableObject = false)]
        public PluginTabModel PluginTabModel
        {
            get { return GetValue<PluginTabModel>(PluginTabModelProperty); }
            private set { SetValue(PluginTabModelProperty, value); }
        }

        public bool IsAssociated
        {
            // A null PluginTabModel gives false, because null == false is false in C#. Otherwise
            // the value is true only when the association is not disabled.
            get { return PluginTabModel?.Disabled == false; }
            set
            {
                // Ticking a tab that has no association makes the associator add one, then fetches
                // it again so the mapped properties bind to it. Unticking such a tab changes
                // nothing but still raises the notification.
                if (value && PluginTabModel == null)
                {
                    _associator.AddAssociation(_pluginModel, TabModel);
                    PluginTabModel = _associator.GetPluginTabModel(_pluginModel, TabModel);
                }
                if (PluginTabModel != null)
                {
                    // Existing associations are never removed here; unticking just sets Disabled
                    // to true, so the cell and spans survive for a later re-tick.
                    PluginTabModel.Disabled = !value;
                }
                // IsAssociated is not a registered property and is derived from
                // PluginTabModel.Disabled, so its change has to be announced by hand.
                RaisePropertyChanged(nameof(IsAssociated));
            }
        }

        public static readonly PropertyData RowProperty = RegisterProperty(nameof(Row), typeof(int));

        [ViewModelToModel(nameof(PluginTabModel))]
        public int Row
        {
            get { return GetValue<int>(RowProperty); }
            set { SetValue(RowProperty, value); }
        }

        public static readonly PropertyData ColumnProperty = RegisterProperty(nameof(Column), typeof(int));

        [ViewModelToModel(nameof(PluginTabModel))]
        public int Column
        {
            get { return GetValue<int>(ColumnProperty); }
            set { SetValue(ColumnProperty, value); }
        }

        public static readonly PropertyData RowSpanProperty = RegisterProperty(nameof(RowSpan), typeof(int));

        [ViewModelToModel(nameof(PluginTabModel))]
        public int RowSpan
        {
            get { return GetValue<int>(RowSpanProperty); }
            set { SetValue(RowSpanProperty, value); }
        }

        public static readonly PropertyData ColumnSpanProperty = RegisterProperty(nameof(ColumnSpan), typeof(int));

        [ViewModelToModel(nameof(PluginTabModel))]
        public int ColumnSpan
        {
            get { return GetValue<int>(ColumnSpanProperty); }
            set { SetValue(ColumnSpanProperty, value); }
        }

        public Command CopyToAllTabsCommand { get; private set; }
    }
}
