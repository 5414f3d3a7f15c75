/*
 * Keeps an ordered list of special button models with unique names, writes them under a
 * SpecialButtonsRepository element and reads settings back into buttons that already exist.
 * Editing follows IEditableObject: BeginEdit snapshots clones of every button in a memento,
 * CancelEdit puts those clones back into the list, and EndEdit drops the snapshot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;

namespace BraleLin.Models
{
  /// <summary>
  /// Хранилище специальных кнопок.
  /// </summary>
  internal class SpecialButtonsRepository : IEditableObject
  {
    private SpecialButtonsRepositoryMemento _memento;
    readonly List<SpecialButtonModel> _specialButtons = new List<SpecialButtonModel>();

    /// <summary>
    /// Все доступные специальные кнопки.
    /// </summary>
    public IReadOnlyList<SpecialButtonModel> SpecialButtons { get { return _specialButtons; } }

    /// <summary>
    /// Добавляет специальную кнопку в репозиторий.
    /// </summary>
    /// <param name="name">Имя кнопки.</param>
    public SpecialButtonModel AddButton(string name)
    {
      // Names are compared with ==, so the duplicate check is case-sensitive: adding "Take" twice
      // throws, while "Take" and "take" can both be added.
      if (_specialButtons.Find(b => b.Name == name) != null)
        throw new InvalidOperationException("Special button with such name already exists");
      
      var btn = new SpecialButtonModel(name);
      _specialButtons.Add(btn);
      return btn;
    }

    /// <summary>
    /// Очищает репозиторий.
    /// </summary>
    public void Clear()
    {
      _specialButtons.Clear();
    }

    /// <summary>
    /// Сохранить модель в xml элемент.
    /// </summary>
    /// <param name="parentElement">xml элемент.</param>
    public void Save(XmlElement parentElement)
    {
      Catel.Argument.IsNotNull(nameof(parentElement), parentElement);
      
      var container = parentElement.OwnerDocument.CreateElement(s_specialButtonsRepository);
      foreach (var specBtn in _specialButtons)
      {
        var element = parentElement.OwnerDocument.CreateElement(SpecialButtonModel.s_specialButtonModel);
        specBtn.Save(element);
        container.AppendChild(element);
      }

      parentElement.AppendChild(container);
    }

    /// <summary>
    /// Загрузить модель из xml элемента.
    /// </summary>
    /// <param name="parentElement">xml элемент.</param>
    public void Load(XmlElement parentElement)
    {
      Catel.Argument.IsNotNull(nameof(parentElement), parentElement);
      
      // Load only updates buttons already in the list, matched by their Name attribute. Elements
      // that name an unknown button are skipped, and no button is ever added or removed, so the
      // repository must be filled first, for example by FillSpecBtnsRepository.
      var container = parentElement.SelectSingleNode(s_specialButtonsRepository);
      if (container != null)
      {
        var elements = container.SelectNodes(SpecialButtonModel.s_specialButtonModel);
        if(elements != null)
        {
          foreach(var element in elements)
          {
            var el = element as XmlElement;
            if (el != null)
            {
              var btnName = el.GetAttribute(SpecialButtonModel.s_name);
              var btnModel = _specialButtons.Find(b => b.Name == btnName);
              btnModel ?. Load(el);
            }
          }
        }
      }
    }

    public void BeginEdit()
    {
      // A snapshot from an earlier BeginEdit is kept, so repeated BeginEdit calls still roll back
      // to the first one.
      _memento = _memento ?? new SpecialButtonsRepositoryMemento(this);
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

    static readonly string s_specialButtonsRepository = "SpecialButtonsRepository";

    class SpecialButtonsRepositoryMemento
    {
      readonly List<SpecialButtonModel> _models = new List<SpecialButtonModel>();

      public SpecialButtonsRepositoryMemento(SpecialButtonsRepository repo)
      {
        if (repo == null)
          throw new ArgumentNullException(nameof(repo));

        // Each clone carries Name, a cloned ShortCut and GPIEventName, so later edits to the live
        // buttons leave the snapshot unchanged.
        foreach (var m in repo._specialButtons)
          _models.Add((SpecialButtonModel)m.Clone());  
      }

      public void Restore(SpecialButtonsRepository repo)
      {
        if (repo == null)
          throw new ArgumentNullException(nameof(repo));

        // Afterwards the list holds the memento's clones rather than the earlier instances, so
        // button references taken before CancelEdit no longer point into the repository.
        repo._specialButtons.Clear();
        _models.ForEach(m => repo._specialButtons.Add(m));
      }
    }
  }
}
