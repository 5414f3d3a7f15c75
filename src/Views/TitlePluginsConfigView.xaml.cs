/*
 * Code-behind that only loads this Catel data window's XAML layout.
 */
using System.Windows.Controls;

using TitlePluginsInterfaces;

namespace BraleLin.Views
{
  /// <summary>
  /// Interaction logic for TitlePluginsConfigView.xaml
  /// </summary>
  internal partial class TitlePluginsConfigView : Catel.Windows.DataWindow
  {
    public TitlePluginsConfigView()
    {
      InitializeComponent();
    }
  }
}
