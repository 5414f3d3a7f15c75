/*
 * Code-behind of the tab configuration window, a Catel DataWindow; the constructor just loads the
 * XAML.
 */
using Catel.Windows;

namespace BraleLin.Views
{
    internal partial class TabConfigView : DataWindow
    {
        public TabConfigView()
        {
            InitializeComponent();
        }
    }
}
