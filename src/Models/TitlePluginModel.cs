using Catel.Data;
using BraleLin.GPIEvents.Interfaces;
using BraleLin.ShortCuts.Interfaces;
using System;
using System.Xml;

namespace BraleLin.Models
{
  /// <summary>
  /// Представляет модель плагина графики.
  /// </summary>
  internal class TitlePluginModel : PluginModelBase, IModelWithShortCut, IModelWithGPIEvent
  {
    private TitlePluginsInterfaces.ShortCutKey _shortCut = new TitlePluginsInterfaces.ShortCutKey();
    /// <summary>
    /// Создает объект <see cref="TitlePluginModel"/>.
    /// </summary>
    /// <param name="titlePluginManager">Плагин-менеджер плагинов графики.</param>
    public TitlePluginModel(TitlePluginManager titlePluginManager) : base(titlePluginManager)
    {
    }
    /// <summary>
    /// Создает объект <see cref="TitlePluginModel"/>.
    /// </summary>
    /// <param name="id">Идентификатор модели.</param>
    /// <param name="titlePluginManager">Плагин-менеджер плагинов графики.</param>
    protected TitlePluginModel(Guid id, TitlePluginManager titlePluginManager) : base(id, titlePluginManager)
    {
    }

    /// <summary>
    /// Устанавливает путь к открытому проекту.
    /// </summary>
    /// <param name="fileName">Путь к файлу проекта.</param>
    public override void SetCurrentProjectPath(string fileName)
    {
      TitlePlugin?.SetCurrentProjectPath(fileName);
    }
    /// <summary>
    /// Сохраняет модель в XML элемент.
    /// </summary>
    /// <param name="element">XML элемент.</param>
    /// <exception cref="ArgumentNullException">element</exception>
    public override void Save(XmlElement element)
    {
      Catel.Argument.IsNotNull(nameof(element), element);
      
      element.SetAttribute(nameof(ProcessorsUse), ProcessorsUse.ToString());
      element.SetAttribute(s_xmlFieldPluginName, TitlePlugin?.Name ?? string.Empty);
      element.SetAttribute(s_xmlFieldButtonName, Name);
      element.SetAttribute(s_pluginGroup, Group.ToString());
      ShortCut?.Save(element);
      element.SetAttribute(s_xmlGPIEventName, GPIEventName);
      var pluginElement = element.OwnerDocument.CreateElement(s_xmlFieldTitlePlugin);
      TitlePlugin?.Save(pluginElement);
      element.AppendChild(pluginElement);
      base.Save(element);
    }
    /// <summary>
    /// Загружает модель из XML элемента.
    /// </summary>
    /// <param name="element">XML элемент.</param>
    public override void Load(XmlElement element)
    {
      if (element == null)
        return;

      int val = 0;
      if (!int.TryParse(element.GetAttribute(nameof(ProcessorsUse)), out val))
        val = s_processorsUseDefault;
      ProcessorsUse = val;

      Name = element.GetAttribute(s_xmlFieldButtonName);

      if (int.TryParse(element.GetAttribute(s_pluginGroup), out val))
        Group = new PluginGroup(val);
      else
        Group = PluginGroup.DefaultGroup;

      var pluginName = element.GetAttribute(s_xmlFieldPluginName);
      if (!string.IsNullOrEmpty(pluginName))
      {
        TitlePluginMgr.CreatePlugin(pluginName, out TitlePluginsInterfaces.Interfaces.ITitlePluginExt plugin);
        if (plugin != null)
        {
          var node = element.SelectSingleNode(s_xmlFieldTitlePlugin);
          if (node != null)
            plugin.Load(node as XmlElement);
        }
        TitlePlugin = plugin;
      }
      var gpi = element.GetAttribute(s_xmlGPIEventName);
      if (!string.IsNullOrEmpty(gpi))
        GPIEventName = gpi;
      try
      {
        var key = new TitlePluginsInterfaces.ShortCutKey();
        key.Load(element);
        ShortCut = key;
      }
      catch
      { }

      base.Load(element);
    }

    /// <summary>
    /// Задать сочетание клавиш.
    /// </summary>
    /// <param name="key">Клавиши.</param>
    /// <exception cref="ArgumentNullException">key</exception>
    public void SetShortCut(TitlePluginsInterfaces.ShortCutKey key)
    {
      Catel.Argument.IsNotNull(nameof(key), key);

      ShortCut = key;
    }

    /// <summary>
    /// Задать GPI событие.
    /// </summary>
    /// <param name="gpi_name">имя GPI события.</param>
    public void SetGPIEvent(string gpi_name)
    {
      GPIEventName = gpi_name;
    }

    /// <summary>
    /// Копирует параметры модели в новый объект.
    /// </summary>
    /// <param name="newObject">Новый объект.</param>
    protected override void OnClone(PluginModelBase newObject)
    {
      var model = newObject as TitlePluginModel;
      model.ProcessorsUse = ProcessorsUse;
      model.Name = Name;
      model.GPIEventName = GPIEventName;
      model.ShortCut = ShortCut?.Clone() as TitlePluginsInterfaces.ShortCutKey;
      model.TitlePlugin = (TitlePlugin as ICloneable)?.Clone() as TitlePluginsInterfaces.Interfaces.ITitlePluginExt;
      base.OnClone(newObject);
    }

    /// <summary>
    /// Освобождает плагин графики.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      (TitlePlugin as IDisposable)?.Dispose();
      base.Dispose(disposing);
    }

    static readonly int s_processorsUseDefault = 1;
    static readonly string s_xmlFieldPluginName = "PluginName";
    static readonly string s_xmlFieldButtonName = "ButtonName";
    static readonly string s_xmlFieldTitlePlugin = "TitlePlugin";
    static readonly string s_nameDefault = "DefaultName";
    static readonly string s_pluginGroup = "PluginGroup";
    static readonly string s_xmlGPIEventName = "GPIEventName";

    /// <summary>
    /// Признак плагина-аниматора.
    /// </summary>
    public static readonly PropertyData IsAnimatorProperty = RegisterProperty(
      nameof(IsAnimator), typeof(bool), true);
    /// <summary>
    /// Признак плагина-аниматора.
    /// </summary>
    public bool IsAnimator
    {
      get { return GetValue<bool>(IsAnimatorProperty); }
      set { SetValue(IsAnimatorProperty, value); }
    }
    /// <summary>
    /// Признак плагина графики с собственным интерфейсом.
    /// </summary>
    public static readonly PropertyData IsTitlePluginWithGUIProperty = RegisterProperty(
      nameof(IsTitlePluginWithGUI), typeof(bool), false);
    /// <summary>
    /// Признак плагина графики с собственным интерфейсом.
    /// </summary>
    public bool IsTitlePluginWithGUI
    {
      get { return GetValue<bool>(IsTitlePluginWithGUIProperty); }
      set { SetValue(IsTitlePluginWithGUIProperty, value); }
    }
    /// <summary>
    /// Плагин графики.
    /// </summary>
    public static readonly PropertyData TitlePluginProperty = RegisterProperty(
      nameof(TitlePlugin), typeof(TitlePluginsInterfaces.Interfaces.ITitlePluginExt), null, (sender, e) => ((TitlePluginModel)sender).OnTitlePluginChanged());
    /// <summary>
    /// Плагин графики.
    /// </summary>
    public TitlePluginsInterfaces.Interfaces.ITitlePluginExt TitlePlugin
    {
      get { return GetValue<TitlePluginsInterfaces.Interfaces.ITitlePluginExt>(TitlePluginProperty); }
      set { SetValue(TitlePluginProperty, value); }
    }

    private void OnTitlePluginChanged()
    {
      IsAnimator = TitlePlugin == null || TitlePlugin is TitlePluginsInterfaces.Interfaces.IAnimator;
      IsTitlePluginWithGUI = TitlePlugin is TitlePluginsInterfaces.ITitlePluginWithGUI;
    }
    /// <summary>
    /// Сочетание клавиш плагина.
    /// </summary>
    public TitlePluginsInterfaces.ShortCutKey ShortCut
    {
      get { return _shortCut; }
      private set
      {
        _shortCut = value;
        SetName4View();
        RaisePropertyChanged(() => ShortCut);
      }
    }
    /// <summary>
    /// Имя кнопки плагина.
    /// </summary>
    public static readonly PropertyData NameProperty = RegisterProperty(
      nameof(Name), typeof(string), s_nameDefault, (sender, e) => ((TitlePluginModel)sender).OnNameChanged());
    /// <summary>
    /// Имя кнопки плагина.
    /// </summary>
    public string Name
    {
      get { return GetValue<string>(NameProperty); }
      set { SetValue(NameProperty, value); }
    }

    private void OnNameChanged()
    {
      SetName4View();
    }
    /// <summary>
    /// Имя кнопки плагина для отображения.
    /// </summary>
    public static readonly PropertyData Name4ViewProperty = RegisterProperty(
      nameof(Name4View), typeof(string));
    /// <summary>
    /// Имя кнопки плагина для отображения.
    /// </summary>
    public string Name4View
    {
      get { return GetValue<string>(Name4ViewProperty); }
      set { SetValue(Name4ViewProperty, value); }
    }
    /// <summary>
    /// Используемые процессоры.
    /// </summary>
    public static readonly PropertyData ProcessorsUseProperty = RegisterProperty(
      nameof(ProcessorsUse), typeof(int), s_processorsUseDefault);
    /// <summary>
    /// Используемые процессоры.
    /// </summary>
    public int ProcessorsUse
    {
      get { return GetValue<int>(ProcessorsUseProperty); }
      set { SetValue(ProcessorsUseProperty, value); }
    }
    /// <summary>
    /// Имя GPI события.
    /// </summary>
    public static readonly PropertyData GPIEventNameProperty = RegisterProperty(
      nameof(GPIEventName), typeof(string), string.Empty);
    /// <summary>
    /// Имя GPI события.
    /// </summary>
    public string GPIEventName
    {
      get { return GetValue<string>(GPIEventNameProperty); }
      set { SetValue(GPIEventNameProperty, value); }
    }
    /// <summary>
    /// Группа плагина.
    /// </summary>
    public static readonly PropertyData GroupProperty = RegisterProperty(
      nameof(Group), typeof(PluginGroup), PluginGroup.DefaultGroup);
    /// <summary>
    /// Группа плагина.
    /// </summary>
    public PluginGroup Group
    {
      get { return GetValue<PluginGroup>(GroupProperty); }
      set { SetValue(GroupProperty, value); }
    }

    private void SetName4View()
    {
      var shortCut = _shortCut?.ToString();
      Name4View = string.IsNullOrEmpty(shortCut) ? Name : $"{Name}({shortCut})";
    }
  }
}
