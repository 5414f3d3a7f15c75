/*
 * Code-behind that only loads this Catel data window's XAML layout.
 */
using System.Windows.Controls;

using TitlePluginsInterfaces;

namespace BraleLin.Views
{
  /// <summary>
  /// Interaction logic for ViewPluginsConfigView.xaml
  /// </summary>
  public partial class ViewPluginsConfigView : Catel.Windows.DataWindow
  {
    public ViewPluginsConfigView()
    {
      InitializeComponent();
    }
  }
}
