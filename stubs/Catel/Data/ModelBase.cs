// Stand-in for Catel's ModelBase (Catel is not served by the package registry): registered
// properties with change notification and callbacks, and an IEditableObject that backs up the
// registered values on BeginEdit and puts them back on CancelEdit.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;

namespace Catel.Data
{
    [Serializable]
    public abstract class ModelBase : INotifyPropertyChanged, IEditableObject
    {
        private static readonly ConcurrentDictionary<Type, PropertyData[]> s_registeredProperties =
            new ConcurrentDictionary<Type, PropertyData[]>();

        private readonly object _lock = new object();
        private Dictionary<string, object> _values = new Dictionary<string, object>();
        // A MemberwiseClone shares _values with its original; the owner check gives the copy its own.
        private object _valuesOwner;
        private Dictionary<string, object> _backup;

        protected ModelBase()
        {
            _valuesOwner = this;
        }

        /// <summary>
        /// This stub's serialization constructor restores nothing, so a deserialized model starts
        /// with default values. Catel's reads the registered property values back from the
        /// serialized data.
        /// </summary>
        protected ModelBase(SerializationInfo info, StreamingContext context)
            : this()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// includeInSerialization is accepted but ignored in this stub. In Catel, passing false
        /// keeps the property out of serialization.
        /// </summary>
        protected static PropertyData RegisterProperty(string name, Type type, object defaultValue = null,
            EventHandler<AdvancedPropertyChangedEventArgs> propertyChangedEventHandler = null,
            bool includeInSerialization = true, bool includeInBackup = true, bool isModelProperty = false)
        {
            return new PropertyData(name, type, defaultValue, propertyChangedEventHandler, includeInBackup);
        }

        protected static PropertyData RegisterProperty<TValue>(string name, Type type, TValue defaultValue,
            EventHandler<AdvancedPropertyChangedEventArgs> propertyChangedEventHandler = null,
            bool includeInSerialization = true, bool includeInBackup = true, bool isModelProperty = false)
        {
            return new PropertyData(name, type, defaultValue, propertyChangedEventHandler, includeInBackup);
        }

        private Dictionary<string, object> Values
        {
            get
            {
                if (!ReferenceEquals(_valuesOwner, this))
                {
                    _values = new Dictionary<string, object>(_values);
                    _valuesOwner = this;
                }
                return _values;
            }
        }

        private static PropertyData[] GetRegisteredProperties(Type type)
        {
            return s_registeredProperties.GetOrAdd(type, t =>
            {
                var properties = new List<PropertyData>();
                for (var current = t; current != null; current = current.BaseType)
                {
                    properties.AddRange(current
                        .GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => f.FieldType == typeof(PropertyData))
                        .Select(f => (PropertyData)f.GetValue(null))
                        .Where(p => p != null));
                }
                return properties.ToArray();
            });
        }

        internal PropertyData FindRegisteredProperty(string name)
        {
            return GetRegisteredProperties(GetType()).FirstOrDefault(p => p.Name == name);
        }

        protected T GetValue<T>(PropertyData property)
        {
            object value;
            lock (_lock)
            {
                if (!Values.TryGetValue(property.Name, out value))
                {
                    value = property.DefaultValue;
                }
            }
            return value is T typedValue ? typedValue : default(T);
        }

        protected void SetValue(PropertyData property, object value)
        {
            object oldValue;
            lock (_lock)
            {
                var values = Values;
                if (!values.TryGetValue(property.Name, out oldValue))
                {
                    oldValue = property.DefaultValue;
                }
                if (Equals(oldValue, value))
                {
                    return;
                }
                values[property.Name] = value;
            }

            var e = new AdvancedPropertyChangedEventArgs(this, property.Name, oldValue, value);
            property.ChangedHandler?.Invoke(this, e);
            RaisePropertyChanged(this, e);
        }

        protected void RaisePropertyChanged<TProperty>(Expression<Func<TProperty>> propertyExpression)
        {
            RaisePropertyChanged(((MemberExpression)propertyExpression.Body).Member.Name);
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            RaisePropertyChanged(this, new AdvancedPropertyChangedEventArgs(this, propertyName));
        }

        protected void RaisePropertyChanged(object sender, AdvancedPropertyChangedEventArgs e)
        {
            OnPropertyChanged(e);
            PropertyChanged?.Invoke(sender, e);
        }

        protected virtual void OnPropertyChanged(AdvancedPropertyChangedEventArgs e)
        {
        }

        #region IEditableObject
        /// <summary>
        /// A second BeginEdit takes a new backup, so a cancel restores what the latest edit began with.
        /// </summary>
        void IEditableObject.BeginEdit()
        {
            lock (_lock)
            {
                _backup = GetRegisteredProperties(GetType())
                    .Where(p => p.IncludeInBackup)
                    .ToDictionary(p => p.Name, p => CopyValue(Values.TryGetValue(p.Name, out var v) ? v : p.DefaultValue));
            }
        }

        void IEditableObject.EndEdit()
        {
            _backup = null;
        }

        void IEditableObject.CancelEdit()
        {
            var backup = _backup;
            _backup = null;
            if (backup == null)
            {
                return;
            }

            foreach (var property in GetRegisteredProperties(GetType()).Where(p => backup.ContainsKey(p.Name)))
            {
                SetValue(property, backup[property.Name]);
            }
        }

        /// <summary>
        /// A backed-up value must not change when the live one is edited, so containers, cloneable
        /// values and nested models are copied.
        /// </summary>
        private static object CopyValue(object value)
        {
            switch (value)
            {
                case string _:
                    return value;
                case ICloneable cloneable:
                    return cloneable.Clone();
                case ModelBase model:
                    var copy = (ModelBase)model.MemberwiseClone();
                    copy._values = model.Values.ToDictionary(p => p.Key, p => CopyValue(p.Value));
                    copy._valuesOwner = copy;
                    copy._backup = null;
                    copy.PropertyChanged = null;
                    return copy;
                case IDictionary dictionary:
                    var dictionaryCopy = (IDictionary)Activator.CreateInstance(dictionary.GetType());
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        dictionaryCopy[entry.Key] = CopyValue(entry.Value);
                    }
                    return dictionaryCopy;
                case IList list when !list.IsFixedSize:
                    var listCopy = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list)
                    {
                        listCopy.Add(CopyValue(item));
                    }
                    return listCopy;
                default:
                    return value;
            }
        }
        #endregion
    }
}
