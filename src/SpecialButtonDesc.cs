/*
 * Holds one special button's settings: its display name, keyboard shortcut, GPI input name and XML
 * field name, with a copy method for editing.
 */
using System;

using TitlePluginsInterfaces;

namespace BraleLin
{
    public class SpecialButtonDesc : ICloneable
    {
        /// <summary>
        /// The None sentinel, also used as the GPI combo's unbound entry; new descriptors start
        /// with it.
        /// </summary>
        public static String EmptyString = "None";

        public string GPIButton
        {
            get { return m_gpiButton; }
            set { m_gpiButton = value; }
        }
        String m_gpiButton = EmptyString;

        public ShortCutKey ShortCut
        {
            get { return m_shortCut; }
            set { m_shortCut = value; }
        }
        ShortCutKey m_shortCut;

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }
        String m_name;

        public SpecialButtonDesc()
        {
        }
        public override string ToString()
        {
            return Name;
        }
        /// <summary>
        /// Deep-copies the shortcut through its own Clone, so editing the copy leaves the
        /// original's shortcut alone.
        /// </summary>
        public Object Clone()
        {
            SpecialButtonDesc clone = new SpecialButtonDesc();
            clone.GPIButton = GPIButton;
            if (ShortCut != null)
                clone.ShortCut = ShortCut.Clone() as ShortCutKey;
            clone.Name = Name;
            clone.XmlFieldName = XmlFieldName;
            return clone;
        }

        public string XmlFieldName = String.Empty;
    }
}
