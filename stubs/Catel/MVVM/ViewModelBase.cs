// Stand-in for Catel's ViewModelBase (Catel is not served by the package registry): [Model]
// properties with their edit session, [ViewModelToModel] mappings, [InterestedIn] notification,
// command refresh and the save / cancel / close life cycle.
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Catel.Data;

namespace Catel.MVVM
{
    public interface IViewModel : INotifyPropertyChanged
    {
        string Title { get; }

        event EventHandler<ViewModelClosedEventArgs> Closed;

        Task<bool> SaveViewModelAsync();

        Task<bool> CancelViewModelAsync();

        Task CloseViewModelAsync(bool? result);
    }

    public class ViewModelClosedEventArgs : EventArgs
    {
        public ViewModelClosedEventArgs(bool? result)
        {
            Result = result;
        }

        public bool? Result { get; }
    }

    public abstract class ViewModelBase : ModelBase, IViewModel
    {
        private static readonly ConcurrentDictionary<Type, Metadata> s_metadata = new ConcurrentDictionary<Type, Metadata>();
        private static event Action<ViewModelBase, string> s_viewModelPropertyChanged;

        private readonly Metadata _metadata;
        private string _title;

        protected ViewModelBase()
        {
            _metadata = s_metadata.GetOrAdd(GetType(), t => new Metadata(t));
            ViewModelCommandManager = new ViewModelCommandManager(this);
            if (_metadata.InterestedIn.Length > 0)
            {
                s_viewModelPropertyChanged += OnAnyViewModelPropertyChanged;
            }
        }

        public event EventHandler<ViewModelClosedEventArgs> Closed;

        public virtual string Title
        {
            get { return _title; }
            protected set
            {
                if (_title != value)
                {
                    _title = value;
                    RaisePropertyChanged(nameof(Title));
                }
            }
        }

        protected ViewModelCommandManager ViewModelCommandManager { get; }

        protected virtual void OnViewModelPropertyChanged(IViewModel viewModel, string propertyName)
        {
        }

        protected virtual Task<bool> SaveAsync()
        {
            return Task.FromResult(true);
        }

        protected virtual Task<bool> CancelAsync()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Unlike Catel, whose save first validates the view model and returns false while it has
        /// errors, this stub runs no validation: it calls SaveAsync and then ends the edit session
        /// of each editable model property.
        /// </summary>
        public async Task<bool> SaveViewModelAsync()
        {
            if (!await SaveAsync())
            {
                return false;
            }
            foreach (var model in EditedModels())
            {
                model.EndEdit();
            }
            return true;
        }

        public async Task<bool> CancelViewModelAsync()
        {
            if (!await CancelAsync())
            {
                return false;
            }
            foreach (var model in EditedModels())
            {
                model.CancelEdit();
            }
            return true;
        }

        public Task CloseViewModelAsync(bool? result)
        {
            s_viewModelPropertyChanged -= OnAnyViewModelPropertyChanged;
            foreach (var model in _metadata.Models.Keys.Select(GetModel).OfType<INotifyPropertyChanged>())
            {
                model.PropertyChanged -= OnModelPropertyChanged;
            }
            Closed?.Invoke(this, new ViewModelClosedEventArgs(result));
            return Task.CompletedTask;
        }

        protected override void OnPropertyChanged(AdvancedPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (_metadata.Models.TryGetValue(e.PropertyName, out var modelAttribute))
            {
                OnModelChanged(e.PropertyName, modelAttribute, e.OldValue);
            }
            else
            {
                foreach (var mapping in _metadata.Mappings.Where(m => m.ViewModelProperty == e.PropertyName))
                {
                    WriteToModel(mapping);
                }
            }

            ViewModelCommandManager.InvalidateCommands();
            s_viewModelPropertyChanged?.Invoke(this, e.PropertyName);
        }

        private object GetModel(string modelProperty)
        {
            return _metadata.Properties[modelProperty].GetValue(this);
        }

        private IEditableObject[] EditedModels()
        {
            return _metadata.Models
                .Where(m => m.Value.SupportIEditableObject)
                .Select(m => GetModel(m.Key))
                .OfType<IEditableObject>()
                .ToArray();
        }

        private void OnModelChanged(string modelProperty, ModelAttribute modelAttribute, object oldModel)
        {
            if (oldModel is INotifyPropertyChanged oldNotifier)
            {
                oldNotifier.PropertyChanged -= OnModelPropertyChanged;
            }

            var model = GetModel(modelProperty);
            if (model is INotifyPropertyChanged notifier)
            {
                notifier.PropertyChanged += OnModelPropertyChanged;
            }
            if (modelAttribute.SupportIEditableObject && model is IEditableObject editable)
            {
                editable.BeginEdit();
            }

            foreach (var mapping in _metadata.Mappings.Where(m => m.Model == modelProperty))
            {
                ReadFromModel(mapping);
            }
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            foreach (var mapping in _metadata.Mappings.Where(m => m.ModelProperty == e.PropertyName &&
                ReferenceEquals(GetModel(m.Model), sender)))
            {
                ReadFromModel(mapping);
            }
        }

        private void ReadFromModel(Mapping mapping)
        {
            var model = GetModel(mapping.Model);
            var modelProperty = model?.GetType().GetProperty(mapping.ModelProperty);
            var viewModelProperty = FindRegisteredProperty(mapping.ViewModelProperty);
            if (modelProperty != null && viewModelProperty != null)
            {
                SetValue(viewModelProperty, modelProperty.GetValue(model));
            }
        }

        private void WriteToModel(Mapping mapping)
        {
            var model = GetModel(mapping.Model);
            var modelProperty = model?.GetType().GetProperty(mapping.ModelProperty);
            var viewModelProperty = FindRegisteredProperty(mapping.ViewModelProperty);
            if (modelProperty?.GetSetMethod() == null || viewModelProperty == null)
            {
                return;
            }

            var value = GetValue<object>(viewModelProperty);
            if (!Equals(modelProperty.GetValue(model), value))
            {
                modelProperty.SetValue(model, value);
            }
        }

        private void OnAnyViewModelPropertyChanged(ViewModelBase viewModel, string propertyName)
        {
            if (!ReferenceEquals(viewModel, this) && _metadata.InterestedIn.Any(t => t.IsInstanceOfType(viewModel)))
            {
                OnViewModelPropertyChanged(viewModel, propertyName);
            }
        }

        private class Mapping
        {
            public string ViewModelProperty;
            public string Model;
            public string ModelProperty;
        }

        private class Metadata
        {
            public Metadata(Type viewModelType)
            {
                Properties = viewModelType
                    .GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(p => p.GetIndexParameters().Length == 0)
                    .GroupBy(p => p.Name)
                    .ToDictionary(g => g.Key, g => g.First());
                Models = Properties.Values
                    .Select(p => new { p.Name, Attribute = p.GetCustomAttribute<ModelAttribute>() })
                    .Where(p => p.Attribute != null)
                    .ToDictionary(p => p.Name, p => p.Attribute);
                Mappings = Properties.Values
                    .Select(p => new { p.Name, Attribute = p.GetCustomAttribute<ViewModelToModelAttribute>() })
                    .Where(p => p.Attribute != null)
                    .Select(p => new Mapping
                    {
                        ViewModelProperty = p.Name,
                        Model = p.Attribute.Model,
                        ModelProperty = string.IsNullOrEmpty(p.Attribute.Property) ? p.Name : p.Attribute.Property,
                    })
                    .ToArray();
                InterestedIn = viewModelType.GetCustomAttributes<InterestedInAttribute>(true)
                    .Select(a => a.ViewModelType)
                    .ToArray();
            }

            public System.Collections.Generic.Dictionary<string, PropertyInfo> Properties { get; }
            public System.Collections.Generic.Dictionary<string, ModelAttribute> Models { get; }
            public Mapping[] Mappings { get; }
            public Type[] InterestedIn { get; }
        }
    }
}
