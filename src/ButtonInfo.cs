/*
 * Holds one title button's settings together with the button itself, and writes them to or reads
 * them from an XML element. save stores the grid position, name, processor setting, disabled flag,
 * GPI input name, shortcut and plug-in name as attributes. It then appends a TitlePlugin child
 * holding the plug-in's own settings. load reads the same attributes back, falling back to
 * defaults on missing or bad values, and asks the plug-in manager to create the named plug-in
 * before handing it that child. Equality and hash code come from the button's ID, so a clone
 * compares equal to its source.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Xml;
using TitlePluginsInterfaces;
using TitlePluginsInterfaces.Interfaces;

namespace BraleLin
{
    /// <summary>
    /// contains Information about a title button: its plug-in and how it is started
    /// this thingy will be saved (Serialized) into the xml file
    /// </summary>
    public class ButtonInfo : ICloneable
    {
        #region Field for restoring xmlitem

        private static string s_xmlFieldRow = "Row";
        private static string s_xmlFieldColumn = "Column";
        private static string s_xmlFieldColumnSpan = "ColumnSpan";
        private static string s_xmlFieldRowSpan = "RowSpan";
        private static string s_xmlFieldButtonName = "ButtonName";
        private static string s_xmlFieldProcessorsUse = "ProcessorsUse";
        private static string s_xmlFieldDisabled = "Disabled";
        private static string s_xmlFieldGpiButtonName = "GpiButtonName";

        private static string s_xmlFieldPluginName = "PluginName";
        private static string s_xmlFieldTitlePlugin = "TitlePlugin";

        #endregion

        #region Private Member
        /// <summary>
        /// Created with the ButtonInfo, so each instance takes the next button ID. Clone replaces
        /// it with a copy that keeps the source's ID.
        /// </summary>
        private ButtonWithID m_button = new ButtonWithID();
        #endregion

        #region Public Properties

        /// <summary>
        /// the button, this buttonInfo referenced
        /// </summary>
        public ButtonWithID Button
        {
            get { return m_button; }
        }

        public string ButtonName
        {
            // Null when the button's content is not a string.
            get { return m_button.Content as string; }
            set { m_button.Content = value; }
        }

        public ITitlePluginExt TitlePlugin { get; set; }

        /// <summary>
        /// Defaults to 1, the same value load falls back to when the attribute is missing or not a
        /// number.
        /// </summary>
        public int ProcessorsUse { get; set; } = 1;

        public bool Disabled { get; set; }

        public string GpiButtonName { get; set; } = SpecialButtonDesc.EmptyString;

        public ShortCutKey ShortCut { get; set; }

        #endregion

        #region Save and Load

        public void save(XmlElement buttonInfoElement)
        {
            // sanity
            if (buttonInfoElement == null)
                return;

            // set columns and row info
            buttonInfoElement.SetAttribute(s_xmlFieldRow, Grid.GetRow(m_button).ToString(CultureInfo.InvariantCulture));
            buttonInfoElement.SetAttribute(s_xmlFieldColumn, Grid.GetColumn(m_button).ToString(CultureInfo.InvariantCulture));
            buttonInfoElement.SetAttribute(s_xmlFieldColumnSpan, Grid.GetColumnSpan(m_button).ToString(CultureInfo.InvariantCulture));
            buttonInfoElement.SetAttribute(s_xmlFieldRowSpan, Grid.GetRowSpan(m_button).ToString(CultureInfo.InvariantCulture));

            // A null name or GPI name is written as an empty attribute, which load reads back as
            // an empty string.
            buttonInfoElement.SetAttribute(s_xmlFieldButtonName, ButtonName ?? string.Empty);
            buttonInfoElement.SetAttribute(s_xmlFieldProcessorsUse, ProcessorsUse.ToString(CultureInfo.InvariantCulture));
            // bool.ToString gives True or False, which bool.TryParse in load accepts.
            buttonInfoElement.SetAttribute(s_xmlFieldDisabled, Disabled.ToString());
            buttonInfoElement.SetAttribute(s_xmlFieldGpiButtonName, GpiButtonName ?? string.Empty);
            // With no shortcut nothing is written here, yet load still builds a ShortCutKey from
            // the same element.
            ShortCut?.Save(buttonInfoElement);

            // save awaiting Plugin name
            buttonInfoElement.SetAttribute(s_xmlFieldPluginName, TitlePlugin != null ? TitlePlugin.Name : string.Empty);

            // save awaiting plugin infos
            XmlElement pluginTo = buttonInfoElement.OwnerDocument.CreateElement(s_xmlFieldTitlePlugin);
            // The TitlePlugin child is appended even when there is no plug-in, and is then left
            // empty.
            if (TitlePlugin != null)
                TitlePlugin.Save(pluginTo);

            buttonInfoElement.AppendChild(pluginTo);
        }

        public void load(XmlElement buttonInfoElement, TitlePluginManager titlePluginManager)
        {
            // sanity
            if (buttonInfoElement == null || titlePluginManager == null)
                return;

            int value;
            // A missing or non-numeric row or column falls back to 0. Spans fall back to 1, and so
            // do values below 1, so a stored span of 0 reads back as 1.
            if (!Int32.TryParse(buttonInfoElement.GetAttribute(s_xmlFieldRow), out value))
                value = 0;
            Grid.SetRow(m_button, value);
            if (!Int32.TryParse(buttonInfoElement.GetAttribute(s_xmlFieldColumn), out value))
                value = 0;
            Grid.SetColumn(m_button, value);
            if (!Int32.TryParse(buttonInfoElement.GetAttribute(s_xmlFieldColumnSpan), out value) || value < 1)
                value = 1;
            Grid.SetColumnSpan(m_button, value);
            if (!Int32.TryParse(buttonInfoElement.GetAttribute(s_xmlFieldRowSpan), out value) || value < 1)
                value = 1;
            Grid.SetRowSpan(m_button, value);

            ButtonName = buttonInfoElement.GetAttribute(s_xmlFieldButtonName);
            if (!Int32.TryParse(buttonInfoElement.GetAttribute(s_xmlFieldProcessorsUse), out value))
                value = 1;
            ProcessorsUse = value;
            bool disabled;
            // A missing or unreadable flag leaves disabled false.
            bool.TryParse(buttonInfoElement.GetAttribute(s_xmlFieldDisabled), out disabled);
            Disabled = disabled;
            GpiButtonName = buttonInfoElement.GetAttribute(s_xmlFieldGpiButtonName);
            // A new ShortCutKey is always assigned, even when the element holds no shortcut, so
            // ShortCut is not null after load.
            var shortCut = new ShortCutKey();
            shortCut.Load(buttonInfoElement);
            ShortCut = shortCut;

            // Load awaiting TitlePlugin
            string pluginName = buttonInfoElement.GetAttribute(s_xmlFieldPluginName);
            // With no plug-in name, TitlePlugin keeps whatever it held before load.
            if (!string.IsNullOrEmpty(pluginName))
            {
                ITitlePluginExt titlePlugin;
                // If the manager gives back null, TitlePlugin becomes null and its settings are
                // not loaded.
                titlePluginManager.CreatePlugin(pluginName, out titlePlugin);
                TitlePlugin = titlePlugin;

                // now load settings for TitlePlugin
                XmlNode pluginInfoNode = buttonInfoElement.SelectSingleNode(s_xmlFieldTitlePlugin);
                if (TitlePlugin != null && pluginInfoNode != null)
                    TitlePlugin.Load(pluginInfoNode as XmlElement);
            }
        }

        #endregion

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is ButtonInfo))
                return false;

            // Only the IDs are compared, so two infos with different settings but the same button
            // ID are equal.
            return Button.ID == ((ButtonInfo)obj).Button.ID;
        }

        public override int GetHashCode()
        {
            return Button.ID;
        }

        #region ICloneable Members

        public object Clone()
        {
            ButtonInfo ret = new ButtonInfo();
            // The button copy brings along the name and grid position and keeps the ID, so the
            // clone equals the original and hashes the same.
            ret.m_button = Button.Clone() as ButtonWithID;
            ret.ProcessorsUse = ProcessorsUse;
            ret.Disabled = Disabled;
            ret.GpiButtonName = GpiButtonName;
            ret.ShortCut = ShortCut?.Clone() as ShortCutKey;
            ICloneable clonablePlugin = TitlePlugin as ICloneable;
            // A plug-in that is not ICloneable is shared between original and clone, so changes to
            // its settings show in both.
            ret.TitlePlugin = clonablePlugin != null ? clonablePlugin.Clone() as ITitlePluginExt : TitlePlugin;
            return ret;
        }

        #endregion
    }
}
