using System;

namespace BraleLin.Models
{
    /// <summary>
    /// Представляет конструктор буилдер для моделей плагинов.
    /// </summary>
    class PluginModelBuilder
    {
        /// <summary>
        /// Плагин-менеджер плагинов графики.
        /// </summary>
        public TitlePluginManager TitlePluginMgr { get; private set; }
        /// <summary>
        /// Создает объект <see cref="PluginModelBuilder"/>.
        /// </summary>
        /// <param name="titlePluginManager">Плагин-менеджер плагинов графики.</param>
        public PluginModelBuilder(TitlePluginManager titlePluginManager)
        {
            if (titlePluginManager == null)
                throw new ArgumentNullException(nameof(titlePluginManager));

            TitlePluginMgr = titlePluginManager;
        }
        /// <summary>
        /// Создает модель плагина графики.
        /// </summary>
        /// <returns>Модель плагина графики.</returns>
        public TitlePluginModel CreateTitlePluginModel()
        {
            return new TitlePluginModel(TitlePluginMgr);
        }
        /// <summary>
        /// Создает модель плагина плэй-листа.
        /// </summary>
        /// <returns>Модель плагина плэй-листа.</returns>
        public ViewPluginModel CreateViewPluginModel()
        {
            return new ViewPluginModel(TitlePluginMgr);
        }
    }
}
