using System.Windows.Controls;

namespace BraleLin.Views
{
  /// <summary>
  /// Interaction logic for TitlePluginConfigView.xaml
  /// </summary>
  internal partial class TitlePluginConfigView : UserControl
  {
    public TitlePluginConfigView()
    {
      InitializeComponent();
    }
  }
}
