using System.Windows.Controls;
using BraleLin.Models;
using Catel;
using Catel.MVVM;
using TitlePluginsInterfaces;

namespace BraleLin.ViewModels
{
    /// <summary>
    /// A view plug-in on the tabs: its model and the control it shows, filled once its data
    /// objects are connected.
    /// </summary>
    internal class ViewPluginViewModel : ViewModelBase
    {
        public ViewPluginViewModel(ViewPluginModel pluginModel)
        {
            Argument.IsNotNull(nameof(pluginModel), pluginModel);
            PluginModel = pluginModel;
            if (pluginModel.ViewPlugin != null)
            {
                PluginView = GetFilledView(pluginModel.ViewPlugin);
            }
        }

        public ViewPluginModel PluginModel { get; }

        /// <summary>
        /// The plug-in's control (a UserControl), or null without a plug-in.
        /// </summary>
        public object PluginView { get; }

        private static object GetFilledView(ITitleViewPlugin viewPlugin)
        {
            viewPlugin.GetView(out UserControl view);
            viewPlugin.FillView();
            return view;
        }
    }
}
