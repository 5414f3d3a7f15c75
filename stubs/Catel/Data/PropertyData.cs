// Stand-in for Catel's registered-property metadata (Catel is not served by the package registry).
using System;

namespace Catel.Data
{
    public class PropertyData
    {
        internal PropertyData(string name, Type type, object defaultValue,
            EventHandler<AdvancedPropertyChangedEventArgs> changedHandler, bool includeInBackup)
        {
            Name = name;
            Type = type;
            DefaultValue = defaultValue ?? (type.IsValueType ? Activator.CreateInstance(type) : null);
            ChangedHandler = changedHandler;
            IncludeInBackup = includeInBackup;
        }

        public string Name { get; }

        public Type Type { get; }

        internal object DefaultValue { get; }

        internal EventHandler<AdvancedPropertyChangedEventArgs> ChangedHandler { get; }

        internal bool IncludeInBackup { get; }
    }

    public class AdvancedPropertyChangedEventArgs : System.ComponentModel.PropertyChangedEventArgs
    {
        public AdvancedPropertyChangedEventArgs(object originalSender, string propertyName)
            : this(originalSender, propertyName, null, null)
        {
        }

        public AdvancedPropertyChangedEventArgs(object originalSender, string propertyName, object oldValue, object newValue)
            : base(propertyName)
        {
            OriginalSender = originalSender;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OriginalSender { get; }

        public object OldValue { get; }

        public object NewValue { get; }
    }
}
