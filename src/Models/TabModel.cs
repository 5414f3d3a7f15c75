using Catel.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml;

namespace BraleLin.Models
{
  /// <summary>
  /// Модель вкладки графична с плагинами.
  /// </summary>
  internal class TabModel : ModelBase, ICloneable
  {
    /// <summary>
    /// Идентификатор вкладки.
    /// </summary>
    public static readonly PropertyData IdProperty = RegisterProperty(
      nameof(Id), typeof(Guid));
    /// <summary>
    /// Идентификатор вкладки.
    /// </summary>
    public Guid Id
    {
      get { return GetValue<Guid>(IdProperty); }
      set { SetValue(IdProperty, value); }
    }
    /// <summary>
    /// Заголовок вкладки.
    /// </summary>
    public static readonly PropertyData TitleProperty = RegisterProperty(
      nameof(Title), typeof(string));
    /// <summary>
    /// Заголовок вкладки.
    /// </summary>
    public string Title
    {
      get { return GetValue<string>(TitleProperty); }
      set { SetValue(TitleProperty, value); }
    }

    /// <summary>
    /// Создает объект <see cref="TabModel"/>.
    /// </summary>
    public TabModel() : base()
    {
      Id = Guid.NewGuid();
    }
    /// <summary>
    /// Создает объект <see cref="TabModel"/>.
    /// </summary>
    /// <param name="id">Идентификатор модели.</param>
    /// <exception cref="ArgumentException">Id must not be empty</exception>
    protected TabModel(Guid id) : base()
    {
      if (id == Guid.Empty)
        throw new ArgumentException("Id must not be empty");

      Id = id;
    }
    /// <summary>
    /// Сохранить модель в xml элемент.
    /// </summary>
    public void Save(XmlElement element)
    {
      Catel.Argument.IsNotNull(nameof(element), element);

      element.SetAttribute(nameof(Title), Title);
      element.SetAttribute(nameof(Id), Id.ToString());
    }
    /// <summary>
    /// Загрузить модель из xml элемента.
    /// </summary>
    public void Load(XmlElement element)
    {
      Catel.Argument.IsNotNull(nameof(element), element);

      Title = element.GetAttribute(nameof(Title));
      if (!Guid.TryParse(element.GetAttribute(nameof(Id)), out Guid id))
        id = Guid.NewGuid();
      Id = id;
    }
    /// <summary>
    /// Создает копию объекта <see cref="TabModel"/>.
    /// </summary>
    /// <returns>Копия объекта.</returns>
    public object Clone()
    {
      return new TabModel(Id) { Title = Title };
    }
  }

  /// <summary>
  /// Представляет хранилище <see cref="TabModel"/>s.
  /// </summary>
  internal class TabModelRepository : IEditableObject
  {
    private TabModelRepositoryMemento _memento;
    readonly ObservableCollection<TabModel> _models = new ObservableCollection<TabModel>();

    /// <summary>
    /// Хранимые модели.
    /// </summary>
    public IReadOnlyCollection<TabModel> Models { get { return _models; } }

    public event EventHandler<RepositoryChangedEventArgs<TabModel>> ModelAdded;
    public event EventHandler<RepositoryChangedEventArgs<TabModel>> ModelRemoved;
    public event EventHandler Cleared;

    protected void OnModelAdded(TabModel model)
    {
      ModelAdded?.Invoke(this, new RepositoryChangedEventArgs<TabModel>(model));
    }

    protected void OnModelRemoved(TabModel model)
    {
      ModelRemoved?.Invoke(this, new RepositoryChangedEventArgs<TabModel>(model));
    }

    protected void OnCleared()
    {
      Cleared?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Добавить новую модель в репозиторий.
    /// </summary>
    /// <returns>Добавленная модель.</returns>
    public TabModel AddModel()
    {
      var tab = new TabModel
      {
        Title = $"Tab{_models.Count + 1}"
      };
      _models.Add(tab);
      OnModelAdded(tab);
      return tab;
    }

    /// <summary>
    /// Добавить модель в репозиторий.
    /// </summary>
    /// <param name="model">Модель, которую нужно добавить</param>
    public void AddModel(TabModel model)
    {
      AddModelInternal(model);
      OnModelAdded(model);
    }

    private void AddModelInternal(TabModel model)
    {
      Catel.Argument.IsNotNull(nameof(model), model);

      if (_models.FirstOrDefault(m => m.Equals(model)) != null)
        throw new InvalidOperationException("Models with such Id already exists");

      _models.Add(model);
    }

    /// <summary>
    /// Удаление модели из репозиория.
    /// </summary>
    /// <param name="model">Модель, которую нужно удалить.</param>
    public void RemoveModel(TabModel model)
    {
      _models.Remove(model);
      OnModelRemoved(model);
    }

    /// <summary>
    /// Очищает репозиторий.
    /// </summary>
    public void Clear()
    {
      ClearInternal();
      OnCleared();
    }

    private void ClearInternal()
    {
      _models.Clear();
    }

    static readonly string s_tabModelRepository = "TabModelRepository";
    static readonly string s_tabModel = "TabModel";

    /// <summary>
    /// Сохранить модели в xml элемент.
    /// </summary>
    /// <param name="parentElement">xml элемент.</param>
    public void Save(XmlElement parentElement)
    {
      Catel.Argument.IsNotNull(nameof(parentElement), parentElement);

      var container = parentElement.OwnerDocument.CreateElement(s_tabModelRepository);
      lock(_models)
      {
        foreach (var tabModel in _models)
        {
          var tabElement = container.OwnerDocument.CreateElement(s_tabModel);
          tabModel.Save(tabElement);
          container.AppendChild(tabElement);
        }
      }
      parentElement.AppendChild(container);
    }
    /// <summary>
    /// Загрузить модели из xml элемента.
    /// </summary>
    /// <param name="parentElement">xml элемент.</param>
    public void Load(XmlElement parentElement)
    {
      if (parentElement == null)
        return;

      lock (_models)
      {
        Clear();

        var container = parentElement.SelectSingleNode(s_tabModelRepository) as XmlElement;
        if (container == null)
          return;

        var tabElements = container.SelectNodes(s_tabModel);
        foreach (var tabElement in tabElements)
        {
          var tabElem = tabElement as XmlElement;
          var tabModel = new TabModel();
          tabModel.Load(tabElem);
          AddModel(tabModel);
        }
      }
    }

    public void BeginEdit()
    {
      _memento = _memento ?? new TabModelRepositoryMemento(this);
    }

    public void EndEdit()
    {
      _memento = null;
    }

    public void CancelEdit()
    {
      _memento?.Restore(this);
      _memento = null;
    }

    class TabModelRepositoryMemento
    {
      readonly List<TabModel> _models = new List<TabModel>();

      public TabModelRepositoryMemento(TabModelRepository repo)
      {
        Catel.Argument.IsNotNull(nameof(repo), repo);
        
        foreach(var m in repo.Models)
          _models.Add((TabModel)m.Clone());
      }

      public void Restore(TabModelRepository repo)
      {
        Catel.Argument.IsNotNull(nameof(repo), repo);
        
        repo.ClearInternal();
        _models.ForEach(m => repo.AddModelInternal(m));
      }
    }
  }
}
