// Plain stand-in for an external view plug-in: a view that shows the plug-in's name.
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using TitlePluginsInterfaces;

namespace PlainTitlePlugins
{
    [IsTitleViewPlugin]
    public class PlainViewPlugin : ITitleViewPlugin, System.ICloneable
    {
        private UserControl _view;

        public string Name => "Plain view";
        public string Description => "Stand-in view plug-in that shows its name.";

        public void SetCurrentProjectPath(string projectPath)
        {
        }

        public void Save(XmlElement element)
        {
        }

        public void Load(XmlElement element)
        {
        }

        public void ShowConfigDialog(Window owner, out bool ok)
        {
            ok = true;
        }

        public void GetView(out UserControl view)
        {
            view = _view ?? (_view = new UserControl { Content = new TextBlock { Text = Name } });
        }

        public void FillView()
        {
        }

        public object Clone()
        {
            return new PlainViewPlugin();
        }
    }
}
