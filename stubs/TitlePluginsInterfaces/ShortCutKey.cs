// Stand-in for the title plug-in SDK's ShortCutKey: a key with its modifiers, compared by value.
using System;
using System.Windows.Input;
using System.Xml;

namespace TitlePluginsInterfaces
{
    public class ShortCutKey : ICloneable, IEquatable<ShortCutKey>
    {
        private const string s_key = "Key";
        private const string s_modifier = "Modifier";

        public ShortCutKey()
            : this(Key.None, ModifierKeys.None)
        {
        }

        public ShortCutKey(Key key, ModifierKeys modifier)
        {
            Key = key;
            Modifier = modifier;
        }

        public Key Key { get; set; }

        public ModifierKeys Modifier { get; set; }

        public object Clone()
        {
            return new ShortCutKey(Key, Modifier);
        }

        public void Save(XmlElement element)
        {
            element.SetAttribute(s_key, ((int)Key).ToString());
            element.SetAttribute(s_modifier, ((int)Modifier).ToString());
        }

        public void Load(XmlElement element)
        {
            int.TryParse(element.GetAttribute(s_key), out int key);
            int.TryParse(element.GetAttribute(s_modifier), out int modifier);
            Key = (Key)key;
            Modifier = (ModifierKeys)modifier;
        }

        /// <summary>
        /// "Ctrl+Shift+F5" style; empty when no key is set.
        /// </summary>
        public override string ToString()
        {
            if (Key == Key.None)
            {
                return string.Empty;
            }

            string text = string.Empty;
            if (Modifier.HasFlag(ModifierKeys.Control))
                text += "Ctrl+";
            if (Modifier.HasFlag(ModifierKeys.Alt))
                text += "Alt+";
            if (Modifier.HasFlag(ModifierKeys.Shift))
                text += "Shift+";
            if (Modifier.HasFlag(ModifierKeys.Windows))
                text += "Win+";
            return text + Key;
        }

        public bool Equals(ShortCutKey other)
        {
            return !(other is null) && Key == other.Key && Modifier == other.Modifier;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ShortCutKey);
        }

        public override int GetHashCode()
        {
            return ((int)Key << 4) ^ (int)Modifier;
        }

        public static bool operator ==(ShortCutKey first, ShortCutKey second)
        {
            return first is null ? second is null : first.Equals(second);
        }

        public static bool operator !=(ShortCutKey first, ShortCutKey second)
        {
            return !(first == second);
        }
    }
}
