/*
 * Pairs a grid cell (a CanvasWithID) with an optional title view plugin whose view fills it, and
 * writes both to and reads both from an XML element. Setting TitlePlugin replaces the cell's
 * children with the plugin's user control. load restores grid position and spans, asks the
 * TitlePluginManager to create the named plugin, assigns it through the property so its view is
 * shown, then passes it the nested TitlePlugin element. save writes the same attributes plus that
 * nested element. Equality and hash code rest only on the canvas ID, which Clone keeps.
 */
using System;
using System.Windows.Controls;
using System.Globalization;
using System.Xml;

namespace BraleLin
{
    /// <summary>
    /// contains Information about xml based Titlebuttons
    /// this thingy will be saved (Serialized) into the xml file
    /// </summary>
    public class CanvasInfo : ICloneable
    {
        #region Field for restoring xmlitem

        /// <summary>
        /// Attribute names shared by save and load; if one side changed a name, a saved layout
        /// would fall back to the defaults on reload.
        /// </summary>
        private static string s_xmlFieldRow = "Row";
        private static string s_xmlFieldColumn = "Column";
        private static string s_xmlFieldColumnSpan = "ColumnSpan";
        private static string s_xmlFieldRowSpan = "RowSpan";

        /// <summary>
        /// PluginName holds the plugin's Name as an attribute, and TitlePlugin names the child
        /// element the plugin writes its own settings into.
        /// </summary>
        private static string s_xmlFieldPluginName = "PluginName";
        private static string s_xmlFieldTitlePlugin = "TitlePlugin";

        #endregion

        #region Private Member
        private CanvasWithID                        m_canvas    = new CanvasWithID();
        private TitlePluginsInterfaces.ITitleViewPlugin        m_titlePlugin;
        #endregion

        #region Public Properties
        
        /// <summary>
        /// the button, this buttonInfo referenced
        /// </summary>
        public CanvasWithID Canvas
        {
            get { return m_canvas; }
        }

        public TitlePluginsInterfaces.ITitleViewPlugin TitlePlugin
        {
            get { return m_titlePlugin; }
            set
            {
                // Clearing first means that assigning a new plugin, or null, removes the previous
                // view; with null the canvas stays empty.
                m_canvas.Children.Clear();

                if (value != null)
                {
                    System.Windows.Controls.UserControl control;
                    value.GetView(out control);
                    m_canvas.Children.Add(control);
                }

                m_titlePlugin = value;
            }
        }
        #endregion

        #region Save and Load

        public void save(System.Xml.XmlElement buttonInfoElement, System.Xml.XmlDocument doc)
        {
            // sanity
            if (buttonInfoElement == null || doc == null)
                return;

            // set columns and row info
            buttonInfoElement.SetAttribute(s_xmlFieldRow, Grid.GetRow(m_canvas).ToString(System.Globalization.CultureInfo.InvariantCulture));
            buttonInfoElement.SetAttribute(s_xmlFieldColumn, Grid.GetColumn(m_canvas).ToString(System.Globalization.CultureInfo.InvariantCulture));
            buttonInfoElement.SetAttribute(s_xmlFieldColumnSpan, Grid.GetColumnSpan(m_canvas).ToString(System.Globalization.CultureInfo.InvariantCulture));
            buttonInfoElement.SetAttribute(s_xmlFieldRowSpan, Grid.GetRowSpan(m_canvas).ToString(System.Globalization.CultureInfo.InvariantCulture));

            // save awaiting Plugin name
            buttonInfoElement.SetAttribute(s_xmlFieldPluginName, m_titlePlugin != null ? m_titlePlugin.Name : string.Empty);

            // save awaiting plugin infos
            XmlElement pluginTo = doc.CreateElement(s_xmlFieldTitlePlugin);
            // With no plugin, an empty TitlePlugin element is still appended and PluginName is
            // empty, so load skips plugin creation for this entry.
            if (m_titlePlugin != null)
                m_titlePlugin.Save(pluginTo);

            buttonInfoElement.AppendChild(pluginTo);
        }

        public void load(System.Xml.XmlElement buttonInfoElement, TitlePluginManager titlePluginManager)
        {
            // sanity
            if (buttonInfoElement == null || titlePluginManager == null)
                return;

            // Missing or non-numeric attributes fall back to row and column 0 and to span 1; for
            // example, Row="abc" places the canvas in row 0.
            int value = 0;
            if (!Int32.TryParse(buttonInfoElement.GetAttribute(s_xmlFieldRow), out value))
                value = 0;
            Grid.SetRow(m_canvas, value);
            if (!Int32.TryParse(buttonInfoElement.GetAttribute(s_xmlFieldColumn), out value))
                value = 0;
            Grid.SetColumn(m_canvas, value);
            if (!Int32.TryParse(buttonInfoElement.GetAttribute(s_xmlFieldColumnSpan), out value))
                value = 1;
            Grid.SetColumnSpan(m_canvas, value);
            // WPF rejects a row span below 1 with an exception, so a stored RowSpan of 0 or a
            // negative value ends up as 1 through the catch.
            try
            {
                if (!Int32.TryParse(buttonInfoElement.GetAttribute(s_xmlFieldRowSpan), out value))
                    value = 1;
                Grid.SetRowSpan(m_canvas, value);
            }
            catch
            {
                Grid.SetRowSpan(m_canvas,1);
            }
            



            // Load awaiting TitlePlugin
            string pluginName = buttonInfoElement.GetAttribute(s_xmlFieldPluginName);

            // Do we have a Title Plugin to load?
            if (!string.IsNullOrEmpty(pluginName))
            {
                // Create Awaiting TitlePlugin
                TitlePluginsInterfaces.ITitleViewPlugin viewPlugin;
                // If the manager yields null, assigning it below clears the canvas, and the
                // settings step is skipped because m_titlePlugin is null.
                titlePluginManager.CreateViewPlugin(pluginName, out viewPlugin);

                // Asign to CanvasInfo so Canvas is filled with buttons
                TitlePlugin = viewPlugin;

                // now load settings for TitlePlugin
                if (m_titlePlugin != null)
                {
                    // A plain name here selects a direct child element called TitlePlugin, which
                    // is the element save appends.
                    XmlNode pluginInfoNode = buttonInfoElement.SelectSingleNode(s_xmlFieldTitlePlugin);
                    if (pluginInfoNode != null)
                        m_titlePlugin.Load(pluginInfoNode as XmlElement);

                }
            }

        }



        #endregion

        /// <summary>
        /// Two infos are equal when their canvases share an ID, so a clone compares equal to its
        /// source and hashes the same.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is CanvasInfo))
                return false;

            CanvasInfo other = (CanvasInfo)obj;

            return Canvas.ID == other.Canvas.ID;
        }

        public override int GetHashCode()
        {
            return Canvas.ID;
        }

        #region ICloneable Members

        /// <summary>
        /// The canvas is replaced before TitlePlugin is set, so the cloned plugin's view lands in
        /// the new canvas. A plugin that does not implement ICloneable is not carried over, and the
        /// clone has an empty canvas.
        /// </summary>
        public object Clone()
        {
            CanvasInfo ret = new CanvasInfo();
            ret.m_canvas = Canvas.Clone() as CanvasWithID;
            ICloneable clonablePlugin = m_titlePlugin as ICloneable;
            if(clonablePlugin != null)
                ret.TitlePlugin = clonablePlugin.Clone() as TitlePluginsInterfaces.ITitleViewPlugin;
            return ret; 
        }

        #endregion
    }
}
