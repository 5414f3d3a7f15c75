/*
 * Chooses the data template for a tab element from the element's runtime type. Animator
 * decorators, view plugin decorators and previews each map to one of the three templates set on
 * the selector, and the first matching case wins.
 */
using System.Windows;
using System.Windows.Controls;
using BraleLin.Models;

namespace BraleLin.ViewModels
{
    internal class TabElementTemplateSelector : DataTemplateSelector
    {
        public DataTemplate AnimatorTemplate { get; set; }
        public DataTemplate ViewPluginTemplate { get; set; }
        public DataTemplate PreviewTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            switch (item)
            {
                case AnimatorTabDecoratorViewModel _:
                    return AnimatorTemplate;
                case ViewPluginTabDecoratorViewModel _:
                    return ViewPluginTemplate;
                case PreviewViewModel _:
                    return PreviewTemplate;
            }
            // Any other item falls back to the base selector, which in WPF returns null.
            return base.SelectTemplate(item, container);
        }
    }

}
