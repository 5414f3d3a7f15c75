using Catel.Data;
using System;
using System.Xml;

namespace BraleLin.Models
{
    /// <summary>
    /// Модель настройки действия на доске.
    /// </summary>
    internal class SLBoardModel : ModelBase
    {
        /// <summary>
        /// Тип доски.
        /// </summary>
        public static readonly PropertyData BoardTypeProperty = RegisterProperty(
            nameof(BoardType), typeof(SLBoardsManager.enumBoardType));
        /// <summary>
        /// Тип доски.
        /// </summary>
        public SLBoardsManager.enumBoardType BoardType
        {
            get { return GetValue<SLBoardsManager.enumBoardType>(BoardTypeProperty); }
            set { SetValue(BoardTypeProperty, value); }
        }
        /// <summary>
        /// Имя доски.
        /// </summary>
        public static readonly PropertyData TitleTargetNameProperty = RegisterProperty(
            nameof(TitleTargetName), typeof(string));
        /// <summary>
        /// Имя доски.
        /// </summary>
        public string TitleTargetName
        {
            get { return GetValue<string>(TitleTargetNameProperty); }
            set { SetValue(TitleTargetNameProperty, value); }
        }

        /// <summary>
        /// Сохранить модель в xml элемент.
        /// </summary>
        public void Save(XmlElement element)
        {
            Catel.Argument.IsNotNull(nameof(element), element);

            element.SetAttribute(nameof(BoardType), BoardType.ToString());
            element.SetAttribute(nameof(TitleTargetName), TitleTargetName);
        }

        /// <summary>
        /// Загрузить модель из xml элемента.
        /// </summary>
        public void Load(XmlElement element)
        {
            Catel.Argument.IsNotNull(nameof(element), element);

            Enum.TryParse(element.GetAttribute(nameof(BoardType)), out SLBoardsManager.enumBoardType type);
            BoardType = type;
            TitleTargetName = element.GetAttribute(nameof(TitleTargetName));
        }
    }
}
