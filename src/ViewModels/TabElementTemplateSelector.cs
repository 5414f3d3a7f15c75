using System.Windows;
using System.Windows.Controls;
using BraleLin.Models;

namespace BraleLin.ViewModels
{
    internal class TabElementTemplateSelector : DataTemplateSelector
    {
        public DataTemplate AniamatorTemplate { get; set; }
        public DataTemplate ViewPluginTemplate { get; set; }
        public DataTemplate PreviewTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            return base.SelectTemplate(item, container);
        }
    }

}
