/*
 * Backs the preview configuration dialog: whether the preview is shown and its grid cell and
 * spans. Each property is mapped by Catel's ViewModelToModel onto the same-named property of the
 * PreviewModel passed in. Their setters are public so the dialog can edit them.
 */
using BraleLin.Models;
using Catel;
using Catel.Data;
using Catel.MVVM;

namespace BraleLin.ViewModels
{
    internal class PreviewConfigViewModel : ViewModelBase
    {
        public PreviewConfigViewModel(PreviewModel previewModel)
        {
            // Throws ArgumentNullException before anything is stored, so PreviewModel is never
            // null afterwards.
            Argument.IsNotNull(nameof(previewModel), previewModel);
            PreviewModel = previewModel;
        }

        /// <summary>
        /// Caption shown by the DataWindow that hosts this view model.
        /// </summary>
        public override string Title => "Preview configuration";

        public static readonly PropertyData PreviewModelProperty = RegisterProperty(nameof(PreviewModel), typeof(PreviewModel));

        /// <summary>
        /// Unlike PreviewViewModel, this keeps Catel's default IEditableObject support, so Catel
        /// begins an edit on the model and cancels it when the dialog is canceled.
        /// </summary>
        [Model]
        public PreviewModel PreviewModel
        {
            get { return GetValue<PreviewModel>(PreviewModelProperty); }
            private set { SetValue(PreviewModelProperty, value); }
        }

        public static readonly PropertyData ShowPreviewProperty = RegisterProperty(nameof(ShowPreview), typeof(bool));

        [ViewModelToModel(nameof(PreviewModel))]
        public bool ShowPreview
        {
            get { return GetValue<bool>(ShowPreviewProperty); }
            set { SetValue(ShowPreviewProperty, value); }
        }

        public static readonly PropertyData RowProperty = RegisterProperty(nameof(Row), typeof(int));

        /// <summary>
        /// Edits go straight through to PreviewModel.Row, and model changes come back here through
        /// the mapping.
        /// </summary>
        [ViewModelToModel(nameof(PreviewModel))]
        public int Row
        {
            get { return GetValue<int>(RowProperty); }
            set { SetValue(RowProperty, value); }
        }

        public static readonly PropertyData ColumnProperty = RegisterProperty(nameof(Column), typeof(int));

        [ViewModelToModel(nameof(PreviewModel))]
        public int Column
        {
            get { return GetValue<int>(ColumnProperty); }
            set { SetValue(ColumnProperty, value); }
        }

        public static readonly PropertyData RowSpanProperty = RegisterProperty(nameof(RowSpan), typeof(int));

        [ViewModelToModel(nameof(PreviewModel))]
        public int RowSpan
        {
            get { return GetValue<int>(RowSpanProperty); }
            set { SetValue(RowSpanProperty, value); }
        }

        public static readonly PropertyData ColumnSpanProperty = RegisterProperty(nameof(ColumnSpan), typeof(int));

        [ViewModelToModel(nameof(PreviewModel))]
        public int ColumnSpan
        {
            get { return GetValue<int>(ColumnSpanProperty); }
            set { SetValue(ColumnSpanProperty, value); }
        }
    }
}
