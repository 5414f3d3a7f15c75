using Catel.Data;
using BraleLin.GPIEvents.Interfaces;
using BraleLin.ShortCuts.Interfaces;
using System;
using System.Xml;

namespace BraleLin.Models
{
  /// <summary>
  /// Представляет модель специальной кнопки.
  /// </summary>
  internal class SpecialButtonModel : ModelBase, IShortCutSource, IGPIEventSource, IModelWithShortCut, IModelWithGPIEvent, ICloneable
  {
    private ISpecialButtonsProcessor _buttonProcessor;
    /// <summary>
    /// Создает объект <see cref="SpecialButtonModel"/>.
    /// </summary>
    public SpecialButtonModel(string name)
    {
      if (string.IsNullOrEmpty(name))
        throw new ArgumentException("Name of special buttons must not be empty");

      Name = name;
      ShortCut = new TitlePluginsInterfaces.ShortCutKey();
    }
    /// <summary>
    /// Устанавливает обработчик специальных кнопок.
    /// </summary>
    /// <param name="buttonProcessor">Обработчик специальных кнопок.</param>
    public void SetSpecialButtonProcessor(ISpecialButtonsProcessor buttonProcessor)
    {
      _buttonProcessor = buttonProcessor;
    }
    /// <summary>
    /// Загрузить модель из xml элемента.
    /// </summary>
    /// <param name="element">xml элемент.</param>
    public void Load(XmlElement element)
    {
      Catel.Argument.IsNotNull(nameof(element), element);

      Name = element.GetAttribute(s_name);
      ShortCut.Load(element);

      var gpi = element.GetAttribute(s_xmlGPIEventName);
      if (!string.IsNullOrEmpty(gpi))
        GPIEventName = gpi;
    }
    /// <summary>
    /// Сохранить модель в xml элемент.
    /// </summary>
    /// <param name="element">xml элемент.</param>
    public void Save(XmlElement element)
    {
      Catel.Argument.IsNotNull(nameof(element), element);

      element.SetAttribute(s_name, Name);
      ShortCut.Save(element);
      element.SetAttribute(s_xmlGPIEventName, GPIEventName);
    }
    /// <summary>
    /// Обрабатывает сочетние клавиш.
    /// </summary>
    public void ProcessShortCut()
    {
      _buttonProcessor?.ProcessSpecialButton(Name);
    }
    /// <summary>
    /// Обрабатывает GPI событие.
    /// </summary>
    public void ProcessGPIEvent()
    {
      _buttonProcessor?.ProcessSpecialButton(Name);
    }
    /// <summary>
    /// Задает сочетание клавиш.
    /// </summary>
    /// <param name="key">Сочетание клавиш.</param>
    public void SetShortCut(TitlePluginsInterfaces.ShortCutKey key)
    {
      Catel.Argument.IsNotNull(nameof(key), key);

      ShortCut = key;
    }

    /// <summary>
    /// Устанавливает GPI событие.
    /// </summary>
    /// <param name="gpi_name">Имя GPI события.</param>
    public void SetGPIEvent(string gpi_name)
    {
      GPIEventName = gpi_name;
    }

    /// <summary>
    /// Создает копию специальной кнопки.
    /// </summary>
    /// <returns>Копия объекта.</returns>
    public object Clone()
    {
      return new SpecialButtonModel(Name)
      {
        ShortCut = (TitlePluginsInterfaces.ShortCutKey)ShortCut.Clone(),
        GPIEventName = GPIEventName
      };
    }

    /// <summary>
    /// Имя класса параметров специальной кнопки.
    /// </summary>
    public static readonly string s_specialButtonModel = "SpecialButtonModel";
    /// <summary>
    /// Имя модели специальной кнопки.
    /// </summary>
    public static readonly PropertyData NameProperty = RegisterProperty(
      nameof(Name), typeof(string), string.Empty);
    /// <summary>
    /// Имя модели специальной кнопки.
    /// </summary>
    public string Name
    {
      get { return GetValue<string>(NameProperty); }
      set { SetValue(NameProperty, value); }
    }
    /// <summary>
    /// Сочетание клавиш специальной кнопки.
    /// </summary>
    public static readonly PropertyData ShortCutProperty = RegisterProperty(
      nameof(ShortCut), typeof(TitlePluginsInterfaces.ShortCutKey));
    /// <summary>
    /// Сочетание клавиш специальной кнопки.
    /// </summary>
    public TitlePluginsInterfaces.ShortCutKey ShortCut
    {
      get { return GetValue<TitlePluginsInterfaces.ShortCutKey>(ShortCutProperty); }
      private set { SetValue(ShortCutProperty, value); }
    }
    /// <summary>
    /// GPIEvent cпециальной кнопки.
    /// </summary>
    public static readonly PropertyData GPIEventProperty = RegisterProperty(
      "GPIEvent", typeof(string));
    /// <summary>
    /// GPIEvent cпециальной кнопки.
    /// </summary>
    public string GPIEventName
    {
      get { return GetValue<string>(GPIEventProperty); }
      private set { SetValue(GPIEventProperty, value); }
    }

    public static readonly string s_name = "Name";
    public static readonly string s_xmlGPIEventName = "GPIEventName";
  }
  /// <summary>
  /// Статический класс-хелпер для работы со специальными кнопками.
  /// </summary>
  internal static class SpecialButtonsHelper
  {
    /// <summary>
    /// Заполняет репозиторий специальных кнопок дефолтными кнопками.
    /// </summary>
    /// <param name="specBtnsRepo">Репозиторий специальных кнопок.</param>
    public static void FillSpecBtnsRepository(this SpecialButtonsRepository specBtnsRepo)
    {
      if (specBtnsRepo == null)
        throw new ArgumentNullException(nameof(specBtnsRepo));
      
      specBtnsRepo.AddButton(s_stopAll);
      specBtnsRepo.AddButton(s_abortAll);
      specBtnsRepo.AddButton(s_stopDefault);
      specBtnsRepo.AddButton(s_stopGroup1);
      specBtnsRepo.AddButton(s_stopGroup2);
      specBtnsRepo.AddButton(s_stopGroup3);
      specBtnsRepo.AddButton(s_take);
    }

    public static readonly string s_stopAll = "StopAll";
    public static readonly string s_abortAll = "AbortAll";
    public static readonly string s_stopDefault = "StopDefault";
    public static readonly string s_stopGroup1 = "StopGroup1";
    public static readonly string s_stopGroup2 = "StopGroup2";
    public static readonly string s_stopGroup3 = "StopGroup3";
    public static readonly string s_take = "Take";
  }
}
