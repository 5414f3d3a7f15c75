/*
 * Keeps an ordered, observable list of plugin models, raising events when models are added,
 * removed or cleared. Models can be reordered only past others of the same runtime type. The list
 * is written to and read back from XML under a PluginModelRepository element, with title plugin
 * models and all others stored under separate element names and rebuilt through the model builder.
 * BeginEdit takes a snapshot of cloned models that CancelEdit puts back, and disposing the
 * repository disposes every model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using TitlePluginsInterfaces;

namespace BraleLin.Models
{
    /// <summary>
    /// Interface IEditableObject realized to save list state
    /// and restore it when editing is cancelled
    /// </summary>
    internal class PluginModelRepository : IEditableObject, IDisposable
    {
        /// <summary>
        /// The list's order is the order used when saving; Models exposes it through a read-only
        /// interface, so changes go through the methods below.
        /// </summary>
        private readonly ObservableCollection<PluginModelBase> _models = new ObservableCollection<PluginModelBase>();
        /// <summary>
        /// Snapshot taken by BeginEdit; null whenever no edit is in progress.
        /// </summary>
        private PluginModelRepositoryMemento _memento = null;
        private PluginModelBuilder _modelBuilder;
        private bool disposedValue = false;

        public IReadOnlyCollection<PluginModelBase> Models => _models;

        public event EventHandler<RepositoryChangedEventArgs<PluginModelBase>> ModelAdded;
        public event EventHandler<RepositoryChangedEventArgs<PluginModelBase>> ModelRemoved;
        public event EventHandler Cleared;
        protected void OnModelAdded(PluginModelBase model)
        {
            ModelAdded?.Invoke(this, new RepositoryChangedEventArgs<PluginModelBase>(model));
        }

        protected void OnModelRemoved(PluginModelBase model)
        {
            ModelRemoved?.Invoke(this, new RepositoryChangedEventArgs<PluginModelBase>(model));
        }

        protected void OnCleared()
        {
            Cleared?.Invoke(this, EventArgs.Empty);
        }

        public PluginModelRepository(PluginModelBuilder modelBuilder)
        {
            if (modelBuilder == null)
            {
                throw new ArgumentNullException("modelBuilder");
            }
            _modelBuilder = modelBuilder;
        }
        /// <summary>
        /// Forwards the path to each model currently in the list; models added later do not receive
        /// it here.
        /// </summary>
        public void SetCurrentProjectPath(string fileName)
        {
            foreach (var m in _models)
            {
                m.SetCurrentProjectPath(fileName);
            }
        }
        /// <summary>
        /// Public add path that raises ModelAdded; the memento restore uses AddModelInternal
        /// instead so no events fire.
        /// </summary>
        public void AddModel(PluginModelBase model)
        {
            AddModelInternal(model);
            OnModelAdded(model);
        }
        private void AddModelInternal(PluginModelBase model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            // Duplicates are found with the models' Equals, so two models that compare equal
            // cannot both be stored.
            if (_models.FirstOrDefault(m => m.Equals(model)) != null)
            {
                throw new InvalidOperationException("Models with such Id already exists");
            }

            _models.Add(model);
        }

        /// <summary>
        /// A null model is ignored rather than rejected.
        /// </summary>
        public void RemoveModel(PluginModelBase model)
        {
            if (model == null)
            {
                return; 
            }

            _models.Remove(model);
            OnModelRemoved(model);
        }

        public void Clear()
        {
            _models.Clear();
            OnCleared();
        }
 
        /// <summary>
        /// Moves the model to the position of the next model of the same runtime type, skipping
        /// others. For [T1, V1, T2] with T1 and T2 of one type, MoveDown(T1) finds index 2 and
        /// Move(0, 2) gives [V1, T2, T1]. Nothing changes when no later model of that type exists.
        /// </summary>
        public void MoveDown(PluginModelBase model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            int index = _models.IndexOf(model);
            int newIndex = FindNextIndex(index, model.GetType());

            if (newIndex != -1)
            {
                _models.Move(index, newIndex);
            }
        }

        /// <summary>
        /// Scans forward from the slot after index for an exact runtime type match, so derived
        /// types do not match. Returns -1 when none is found.
        /// </summary>
        private int FindNextIndex(int index, Type modelType)
        {
            for (int i = index + 1; (i < _models.Count); i++)
            {
                if (_models[i].GetType() == modelType)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Mirror of MoveDown: moves to the position of the nearest earlier model of the same
        /// runtime type, if any.
        /// </summary>
        public void MoveUp(PluginModelBase model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            Type modelType = model.GetType();
            int index = _models.IndexOf(model);
            int newIndex = FindPrevIndex(index, modelType);

            if (newIndex != -1)
            {
                _models.Move(index, newIndex);
            }
        }
        private int FindPrevIndex(int index, Type modelType)
        {
            for (int i = index - 1; (i >= 0); i--)
            {
                if (_models[i].GetType() == modelType)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Uses the same search as MoveDown, so it is true exactly when MoveDown would move the
        /// model.
        /// </summary>
        public bool CanMoveDown(PluginModelBase model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            return (FindNextIndex(_models.IndexOf(model), model.GetType()) != -1);
        }

        public bool CanMoveUp(PluginModelBase model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            return (FindPrevIndex(_models.IndexOf(model), model.GetType()) != -1);
        }

        private static readonly string s_pluginModelRepository = "PluginModelRepository";
        private static readonly string s_titlePluginModel = "TitlePluginModel";
        private static readonly string s_viewPluginModel = "ViewPluginModel";

        /// <summary>
        /// Writes one child element per model in list order; a model that is not a TitlePluginModel
        /// is stored under the ViewPluginModel name.
        /// </summary>
        public void Save(XmlElement parentElement)
        {
            if (parentElement == null)
            {
                throw new ArgumentNullException("parentElement");
            }

            XmlElement element = parentElement.OwnerDocument.CreateElement(s_pluginModelRepository);

            lock (_models)
            {
                foreach (var m in _models)
                {
                    XmlElement subElement =
                    element.OwnerDocument.CreateElement((m is TitlePluginModel) ? s_titlePluginModel : s_viewPluginModel);
                    m.Save(subElement);
                    element.AppendChild(subElement);
                }
            }

            parentElement.AppendChild(element);
        }
        /// <summary>
        /// Clears the list first, raising Cleared, so a file without a PluginModelRepository
        /// element leaves the repository empty. All title models are then loaded before all view
        /// models, so after loading every title model precedes every view model whatever order was
        /// saved. Each model is added through AddModel, raising ModelAdded, and a duplicate throws.
        /// </summary>
        public void Load(XmlElement parentElement)
        {
            if (parentElement == null)
            {
                throw new ArgumentNullException("parentElement");
            }

            lock (_models)
            {
                Clear();
                var element = parentElement.SelectSingleNode(s_pluginModelRepository) as XmlElement;
                if (element == null)
                {
                    return;
                }

                LoadPluginModels(element.SelectNodes(s_titlePluginModel), () => _modelBuilder.CreateTitlePluginModel());
                LoadPluginModels(element.SelectNodes(s_viewPluginModel), () => _modelBuilder.CreateViewPluginModel());
            }
        }

        /// <summary>
        /// Creates a fresh model per node through the builder, lets it read its own data, then adds
        /// it.
        /// </summary>
        private void LoadPluginModels(XmlNodeList modelsNodes, Func<PluginModelBase> creationFunc)
        {
            if (creationFunc == null)
            {
                return;
            }

            foreach (var modelNode in modelsNodes)
            {
                var element = modelNode as XmlElement;
                var model = creationFunc();
                model.Load(element);
                AddModel(model);
            }
        }

        #region IEditableObject
        /// <summary>
        /// Only the first call takes a snapshot; nested calls keep the earliest state until EndEdit
        /// or CancelEdit.
        /// </summary>
        public void BeginEdit()
        {
            if (_memento == null)
            {
                _memento = new PluginModelRepositoryMemento(this);
            }
        }

        public void EndEdit()
        {
            _memento = null;
        }

        /// <summary>
        /// Without an earlier BeginEdit this does nothing. Otherwise the current models are
        /// disposed and replaced by the snapshot's clones, and the snapshot is dropped because its
        /// clones now live in the list.
        /// </summary>
        public void CancelEdit()
        {
            _memento?.Restore(this);
            _memento = null;
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// The flag makes repeated calls harmless; models are disposed but stay in the list.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    foreach (var m in _models)
                    {
                        m.Dispose();
                    }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        #region MementoImplementation
        /// <summary>
        /// Stores a clone of each model as it was at BeginEdit, in list order.
        /// </summary>
        private class PluginModelRepositoryMemento
        {
            private readonly List<PluginModelBase> _models = new List<PluginModelBase>(); 
            public PluginModelRepositoryMemento(PluginModelRepository repo)
            {
                if (repo == null)
                {
                    throw new ArgumentNullException("repo");
                }

                foreach (var m in repo.Models)
                {
                    _models.Add((PluginModelBase)m.Clone());
                }
            }

            /// <summary>
            /// Reaches into the repository's private list: disposes and removes the live models,
            /// then adds the stored clones without raising ModelAdded; no Cleared event is raised
            /// either.
            /// </summary>
            public void Restore(PluginModelRepository repo)
            {
                if (repo == null)
                {
                    throw new ArgumentNullException("repo");
                }

                foreach (var m in repo._models)
                {
                    m.Dispose();
                }
                repo._models.Clear();
                _models.ForEach((m) => { repo.AddModelInternal(m); });
            }
        }
        #endregion
    }
}
