/*
 * Gives the main view the preview's place in a tab's grid, plus the control that the preview is
 * drawn into. The cell and spans are mapped from the PreviewModel through Catel's
 * ViewModelToModel. Their setters are private, so a view binding cannot write them back; they
 * follow the model.
 */
using BraleLin.Models;
using Catel;
using Catel.Data;
using Catel.MVVM;

namespace BraleLin.ViewModels
{
    /// <summary>
    /// The preview's place on the tabs and the control the animators preview into.
    /// </summary>
    internal class PreviewViewModel : ViewModelBase
    {
        public PreviewViewModel(PreviewModel previewModel)
        {
            Argument.IsNotNull(nameof(previewModel), previewModel);
            // The control is created once per view model and kept for its lifetime. Every binding
            // to PreviewCtrl gets this same instance.
            PreviewCtrl = new PreviewControl();
            PreviewModel = previewModel;
        }

        public PreviewControl PreviewCtrl { get; }

        public static readonly PropertyData PreviewModelProperty = RegisterProperty(nameof(PreviewModel), typeof(PreviewModel));

        /// <summary>
        /// SupportIEditableObject is off, so this view model does not put the preview model into an
        /// edit that could be rolled back.
        /// </summary>
        [Model(SupportIEditableObject = false)]
        public PreviewModel PreviewModel
        {
            get { return GetValue<PreviewModel>(PreviewModelProperty); }
            private set { SetValue(PreviewModelProperty, value); }
        }

        public static readonly PropertyData RowProperty = RegisterProperty(nameof(Row), typeof(int));

        [ViewModelToModel(nameof(PreviewModel))]
        public int Row
        {
            get { return GetValue<int>(RowProperty); }
            // Private setter: the value comes from PreviewModel.Row through the mapping, not from
            // the view.
            private set { SetValue(RowProperty, value); }
        }

        public static readonly PropertyData ColumnProperty = RegisterProperty(nameof(Column), typeof(int));

        [ViewModelToModel(nameof(PreviewModel))]
        public int Column
        {
            get { return GetValue<int>(ColumnProperty); }
            private set { SetValue(ColumnProperty, value); }
        }

        public static readonly PropertyData RowSpanProperty = RegisterProperty(nameof(RowSpan), typeof(int));

        [ViewModelToModel(nameof(PreviewModel))]
        public int RowSpan
        {
            get { return GetValue<int>(RowSpanProperty); }
            private set { SetValue(RowSpanProperty, value); }
        }

        public static readonly PropertyData ColumnSpanProperty = RegisterProperty(nameof(ColumnSpan), typeof(int));

        [ViewModelToModel(nameof(PreviewModel))]
        public int ColumnSpan
        {
            get { return GetValue<int>(ColumnSpanProperty); }
            private set { SetValue(ColumnSpanProperty, value); }
        }
    }
}
