/*
 * Code-behind of the grid configuration window, a Catel DataWindow; its constructor just loads the
 * XAML.
 */
using Catel.Windows;

namespace BraleLin.Views
{
    internal partial class GridConfigView : DataWindow
    {
        public GridConfigView()
        {
            InitializeComponent();
        }
    }
}
