/*
 * Code-behind of the tab placement control; its constructor just loads the XAML layout.
 */
using System.Windows.Controls;

namespace BraleLin.Views
{
    internal partial class TabPlacementView : UserControl
    {
        public TabPlacementView()
        {
            InitializeComponent();
        }
    }
}
