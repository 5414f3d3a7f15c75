using System;
using System.Xml;
using Catel.Data;

namespace BraleLin.Models
{
    /// <summary>
    /// Представляет модель плагина плэй-листа.
    /// </summary>
    internal class ViewPluginModel : PluginModelBase
    {
      /// <summary>
      /// Создает объект <see cref="ViewPluginModel"/>.
      /// </summary>
      /// <param name="titlePluginManager">Плагин-менеджер плагинов графики.</param>
      public ViewPluginModel(TitlePluginManager titlePluginManager) : base(titlePluginManager)
      {
      }
      /// <summary>
      /// Название плагина вида.
      /// </summary>
      public string Name
      {
        get
        {
          return ViewPlugin?.Name ?? s_undefined;
        }
      }

        /// <summary>
        /// Создает объект <see cref="ViewPluginModel"/>.
        /// </summary>
        /// <param name="id">Идентификатор модели.</param>
        /// <param name="titlePluginManager">Плагин-менеджер плагинов графики.</param>
        protected ViewPluginModel(Guid id, TitlePluginManager titlePluginManager) : base(id, titlePluginManager)
        {
        }

        /// <summary>
        /// Устанавливает путь к открытому проекту.
        /// </summary>
        /// <param name="fileName">Путь к файлу проекта.</param>
        public override void SetCurrentProjectPath(string fileName)
        {
          ViewPlugin?.SetCurrentProjectPath(fileName);
        }
        /// <summary>
        /// Сохраняет модель в xml элемент.
        /// </summary>
        /// <param name="element">xml элемент.</param>
        public override void Save(XmlElement element)
        {
            Catel.Argument.IsNotNull(nameof(element), element);

            element.SetAttribute(s_pluginName, ViewPlugin?.Name ?? string.Empty);
            // сохранение параметров пользователя для плагина
            var pluginElement = element.OwnerDocument.CreateElement(s_viewPlugin);
            ViewPlugin?.Save(pluginElement);
            element.AppendChild(pluginElement);
            base.Save(element);
        }
        /// <summary>
        /// Загружает модель из xml элемента.
        /// </summary>
        /// <param name="element">xml элементт.</param>
        public override void Load(XmlElement element)
        {
            if (element == null)
                return;

            var pluginName = element.GetAttribute(s_pluginName);
            if (!string.IsNullOrEmpty(pluginName))
            {
                TitlePluginMgr.CreateViewPlugin(pluginName, out TitlePluginsInterfaces.ITitleViewPlugin plugin);
                if (plugin != null)
                {
                    var node = element.SelectSingleNode(s_viewPlugin);
                    if (node != null)
                        plugin.Load(node as XmlElement);
                }
                ViewPlugin = plugin;
            }
            base.Load(element);
        }

        /// <summary>
        /// Копирует параметры модели в новый объект.
        /// </summary>
        /// <param name="newObject">Новый объект.</param>
        protected override void OnClone(PluginModelBase newObject)
        {
            (newObject as ViewPluginModel).ViewPlugin = (ViewPlugin as ICloneable)?.Clone() as TitlePluginsInterfaces.ITitleViewPlugin;
            base.OnClone(newObject);
        }

        /// <summary>
        /// Освобождает плагин плэй-листа.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            (ViewPlugin as IDisposable)?.Dispose();
            base.Dispose(disposing);
        }

        static readonly string s_pluginName = "PluginName";
        static readonly string s_viewPlugin = "ViewPlugin";
        static readonly string s_undefined = "(Undefined)";

        /// <summary>
        /// Плагин плэй-листа.
        /// </summary>
        public static readonly PropertyData ViewPluginProperty = RegisterProperty(
          nameof(ViewPlugin), typeof(TitlePluginsInterfaces.ITitleViewPlugin), null, (sender, e) => ((ViewPluginModel)sender).OnViewPluginChanged());
        /// <summary>
        /// Плагин плэй-листа.
        /// </summary>
        public TitlePluginsInterfaces.ITitleViewPlugin ViewPlugin
        {
            get { return GetValue<TitlePluginsInterfaces.ITitleViewPlugin>(ViewPluginProperty); }
            set { SetValue(ViewPluginProperty, value); }
        }

        private void OnViewPluginChanged()
        {
            RaisePropertyChanged(this, new AdvancedPropertyChangedEventArgs(this, nameof(Name)));
        }
    }
}
