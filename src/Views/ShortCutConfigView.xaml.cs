using System.Windows.Controls;
using System.Windows.Input;
using BraleLin.ViewModels;

namespace BraleLin.Views
{
    /// <summary>
    /// Shortcut editor: the pressed keys go to the view model's key-down command.
    /// </summary>
    internal partial class ShortCutConfigView : UserControl
    {
        public ShortCutConfigView()
        {
            InitializeComponent();
        }

        private void ShortCutBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            (DataContext as ShortCutConfigViewModel)?.KeyDownCommand.Execute(e);
        }
    }
}
