/*
 * Code-behind of the preview configuration window, a Catel DataWindow; the constructor just loads
 * the XAML.
 */
using Catel.Windows;

namespace BraleLin.Views
{
    internal partial class PreviewConfigView : DataWindow
    {
        public PreviewConfigView()
        {
            InitializeComponent();
        }
    }
}
