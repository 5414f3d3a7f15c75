/*
 * Describes one tab's grid placement and enabled state for a plugin: row, column, spans and a
 * Disabled flag, keyed by a tab id. It reads and writes these as attributes of an XML element,
 * copies its layout onto other instances, and clones itself. Instances read from XML are built
 * only through CreateFromXmlElement, which needs a parsable tab id.
 */
using Catel.Data;
using System;
using System.Xml;

namespace BraleLin.Models
{
    class PluginTabModel : ModelBase, ICloneable
    {
        /// <summary>
        /// Defaults put a tab in the first cell spanning one row and one column; Load falls back to
        /// them too.
        /// </summary>
        private static readonly int s_rowDefault = 0;
        private static readonly int s_rowSpanDefault = 1;
        private static readonly int s_columnDefault = 0;
        private static readonly int s_columnSpanDefault = 1;
        private static readonly string s_id = "TabId";

        public static readonly PropertyData TabIdProperty = RegisterProperty(nameof(TabId), typeof(Guid), null);
        /// <summary>
        /// Set only by the constructors, so a tab id cannot change after creation.
        /// </summary>
        public Guid TabId
        {
            get { return GetValue<Guid>(TabIdProperty); }
            private set { SetValue(TabIdProperty, value); }//It's private
        }

        public static readonly PropertyData DisabledProperty = RegisterProperty(nameof(Disabled), typeof(bool), null);
        public bool Disabled
        {
            get { return GetValue<bool>(DisabledProperty); }
            set { SetValue(DisabledProperty, value); }
        }

        public static readonly PropertyData RowProperty = 
            RegisterProperty<int>(nameof(Row), typeof(int), s_rowDefault);
        public int Row
        {
            get { return GetValue<int>(RowProperty); }
            set { SetValue(RowProperty, value); }
        }

        public static readonly PropertyData RowSpanProperty =
            RegisterProperty<int>(nameof(RowSpan), typeof(int), s_rowSpanDefault);
        public int RowSpan
        {
            get { return GetValue<int>(RowSpanProperty); }
            set { SetValue(RowSpanProperty, value); }
        }

        public static readonly PropertyData ColumnProperty =
            RegisterProperty<int>(nameof(Column), typeof(int), s_columnDefault);
        public int Column
        {
            get { return GetValue<int>(ColumnProperty); }
            set { SetValue(ColumnProperty, value); }
        }

        public static readonly PropertyData ColumnSpanProperty =
            RegisterProperty<int>(nameof(ColumnSpan), typeof(int), s_columnSpanDefault);
        public int ColumnSpan
        {
            get { return GetValue<int>(ColumnSpanProperty); }
            set { SetValue(ColumnSpanProperty, value); }
        }
        /// <summary>
        /// Leaves TabId empty; such an instance cannot be cloned, because Clone goes through the
        /// checking constructor.
        /// </summary>
        public PluginTabModel()
        {
            TabId = Guid.Empty;
        }
        public PluginTabModel(Guid tabId)
        {
            if (tabId == Guid.Empty)
            {
                throw new ArgumentException("Tab id is empty");
            }
            TabId = tabId;
        }
        /// <summary>
        /// Returns null when the TabId attribute is missing or not a GUID, and throws from the
        /// constructor when it parses to the empty GUID.
        /// </summary>
        public static PluginTabModel CreateFromXmlElement(XmlElement element)
        {
            Guid tabId;
            if (!Guid.TryParse(element.GetAttribute(s_id), out tabId))
            {
                return null;
            }
            var model = new PluginTabModel(tabId);
            model.Load(element);
            return model;
        }
        public void Save(XmlElement element)
        {
            Catel.Argument.IsNotNull("element", element);
            element.SetAttribute(s_id, TabId.ToString());
            element.SetAttribute("Row", Row.ToString());
            element.SetAttribute("RowSpan", RowSpan.ToString());
            element.SetAttribute("Column", Column.ToString());
            element.SetAttribute("ColumnSpan", ColumnSpan.ToString());
            element.SetAttribute("Disabled", Disabled.ToString());
        }

        /// <summary>
        /// Copies layout and Disabled but never the tab id, so the target keeps its own identity.
        /// </summary>
        public void CopyTo(PluginTabModel to)
        {
            Catel.Argument.IsNotNull("to", to);
            CopyBesidesDisabled(to);
            to.Disabled = Disabled;
        }

        public void CopyBesidesDisabled(PluginTabModel to)
        {
            to.Row = Row;
            to.RowSpan = RowSpan;
            to.Column = Column;
            to.ColumnSpan = ColumnSpan;
        }

        /// <summary>
        /// Invalid or missing values never throw. TryParse sets val to 0 on failure, so Row and
        /// Column fall back to 0, while the spans are reset explicitly to 1; for example Row="x"
        /// and no RowSpan give Row 0 and RowSpan 1. Disabled falls back to false, and the
        /// True/False text written by Save reads back.
        /// </summary>
        private void Load(XmlElement element)
        {
            Catel.Argument.IsNotNull("element", element);
            int val;
            int.TryParse(element.GetAttribute("Row"), out val);
            Row = val;
            if (!int.TryParse(element.GetAttribute("RowSpan"), out val))
                val = s_rowSpanDefault;
            RowSpan = val;
            int.TryParse(element.GetAttribute("Column"), out val);
            Column = val;
            if (!int.TryParse(element.GetAttribute("ColumnSpan"), out val))
                val = s_columnSpanDefault;
            ColumnSpan = val;
            bool bval;
            bool.TryParse(element.GetAttribute("Disabled"), out bval);
            Disabled = bval;
        }

        /// <summary>
        /// Builds a new instance with the same id and values; throws ArgumentException if TabId is
        /// empty.
        /// </summary>
        public object Clone()
        {
            return new PluginTabModel(TabId)
            {
                Row = Row,
                RowSpan = RowSpan,
                Column = Column,
                ColumnSpan = ColumnSpan,
                Disabled = Disabled
            };
        }
    }
}
