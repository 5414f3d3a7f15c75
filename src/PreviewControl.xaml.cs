/*
 * Hosts the preview of one plugin at a time: showing a new plugin first hides the previous one,
 * sizes the view box to the canvas, and then lets the plugin draw into this control.
 */
using System.Windows.Controls;
using TitlePluginsInterfaces;

namespace BraleLin
{
    public partial class PreviewControl : UserControl
    {
        public ITitlePluginWithPreview TitlePlugin
        {
            get { return _titlePlugin; }
        }

        private ITitlePluginWithPreview _titlePlugin;

        public PreviewControl()
        {
            InitializeComponent();
        }


        public void ShowPreview(ITitlePluginWithPreview titlePlugin)
        {
            if (_titlePlugin != null)
            {
                _titlePlugin.HidePreview();
            }

            _titlePlugin = titlePlugin;

            // ActualWidth and ActualHeight are zero until the canvas has been laid out, so a
            // preview shown before layout gets a zero-sized view box.
            mainViewBox.Width = mainCanvas.ActualWidth;
            mainViewBox.Height = mainCanvas.ActualHeight;

            // Passing null clears the current plugin after hiding the old one, which leaves no
            // preview showing.
            if (_titlePlugin != null)
            {
                _titlePlugin.ShowPreview(this);
            }
        }

        /// <summary>
        /// The plugin reference is kept after hiding, so TitlePlugin still returns it and the next
        /// ShowPreview calls HidePreview on it again.
        /// </summary>
        public void HidePreview()
        {
            if (_titlePlugin != null)
            {
                _titlePlugin.HidePreview();
            }
        }
    }
}
