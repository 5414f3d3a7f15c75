/*
 * Holds a preview area's grid row, column, spans and a visibility flag, and stores them as
 * attributes of a Preview child element. Save appends that element to the given parent. Load reads
 * it back from the same parent and keeps the current values when the element is absent.
 */
using Catel;
using Catel.Data;
using System.Xml;

namespace BraleLin.Models
{
    internal class PreviewModel : ModelBase
    {
        public int Row
        {
            get { return GetValue<int>(RowProperty); }
            set { SetValue(RowProperty, value); }
        }

        public int RowSpan
        {
            get { return GetValue<int>(RowSpanProperty); }
            set { SetValue(RowSpanProperty, value); }
        }

        public int Column
        {
            get { return GetValue<int>(ColumnProperty); }
            set { SetValue(ColumnProperty, value); }
        }

        public int ColumnSpan
        {
            get { return GetValue<int>(ColumnSpanProperty); }
            set { SetValue(ColumnSpanProperty, value); }
        }

        public bool ShowPreview
        {
            get { return GetValue<bool>(ShowPreviewProperty); }
            set { SetValue(ShowPreviewProperty, value); }
        }

        #region Constants

        private static readonly string s_preview = "Preview";

        #endregion

        #region Property Data

        /// <summary>
        /// Registered without defaults, so a new instance starts with row, column and both spans at
        /// 0 and ShowPreview false.
        /// </summary>
        public static readonly PropertyData RowProperty = RegisterProperty("Row",
            typeof(int));

        public static readonly PropertyData RowSpanProperty = RegisterProperty("RowSpan",
            typeof(int));

        public static readonly PropertyData ColumnProperty = RegisterProperty("Column",
            typeof(int));

        public static readonly PropertyData ColumnSpanProperty = RegisterProperty("ColumnSpan",
            typeof(int));

        public static readonly PropertyData ShowPreviewProperty = RegisterProperty("ShowPreview",
            typeof(bool));

        #endregion

        #region Public Methods

        public void Save(XmlElement parentElement)
        {
            Argument.IsNotNull("parentElement", parentElement);

            var previewElement = parentElement.OwnerDocument.CreateElement(s_preview);

            if (previewElement != null)
            {
                // The attribute names are literal strings, so Load must use exactly the same
                // spelling.
                previewElement.SetAttribute("Row", Row.ToString());
                previewElement.SetAttribute("RowSpan", RowSpan.ToString());
                previewElement.SetAttribute("Column", Column.ToString());
                previewElement.SetAttribute("ColumnSpan", ColumnSpan.ToString());
                previewElement.SetAttribute("ShowPreview", ShowPreview.ToString());

                parentElement.AppendChild(previewElement);
            }
        }

        /// <summary>
        /// A missing or unparseable attribute becomes 0 or false, because TryParse sets its out
        /// value to the default on failure; e.g. RowSpan="two" loads as 0.
        /// </summary>
        public void Load(XmlElement parentElement)
        {
            Argument.IsNotNull("parentElement", parentElement);

            var previewElement = parentElement.SelectSingleNode(s_preview) as XmlElement;

            if (previewElement == null)
                return;

            int tempInt;
            bool tempBool;

            int.TryParse(previewElement.GetAttribute("Row"), out tempInt);
            Row = tempInt;

            int.TryParse(previewElement.GetAttribute("RowSpan"), out tempInt);
            RowSpan = tempInt;

            int.TryParse(previewElement.GetAttribute("Column"), out tempInt);
            Column = tempInt;

            int.TryParse(previewElement.GetAttribute("ColumnSpan"), out tempInt);
            ColumnSpan = tempInt;

            bool.TryParse(previewElement.GetAttribute("ShowPreview"), out tempBool);
            ShowPreview = tempBool;
        }

        #endregion
    }
}
