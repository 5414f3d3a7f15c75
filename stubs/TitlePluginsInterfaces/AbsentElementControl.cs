// Stand-in for the title plug-in SDK's AbsentElementControl: lists the elements a plug-in's XAML
// file lacks.
using System.Collections.Generic;
using System.Windows.Controls;

namespace TitlePluginsInterfaces
{
    public class AbsentElementControl : UserControl
    {
        private readonly TextBlock _fileName = new TextBlock();
        private readonly ListBox _elements = new ListBox();
        private string _fileNameText = string.Empty;
        private List<AbsentElementDesc> _elementList;

        public AbsentElementControl()
        {
            var panel = new DockPanel();
            DockPanel.SetDock(_fileName, Dock.Top);
            panel.Children.Add(_fileName);
            panel.Children.Add(_elements);
            Content = panel;
        }

        public string FileName
        {
            get { return _fileNameText; }
            set
            {
                _fileNameText = value ?? string.Empty;
                _fileName.Text = _fileNameText;
            }
        }

        public List<AbsentElementDesc> Elements
        {
            get { return _elementList; }
            set
            {
                _elementList = value;
                _elements.ItemsSource = value;
            }
        }
    }
}
