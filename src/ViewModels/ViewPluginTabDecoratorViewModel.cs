/*
 * Pairs a ViewPluginViewModel with its PluginTabModel for one tab. The constructor just hands the
 * tuple to TabDecoratorViewModel.
 */
using System;

using BraleLin.Models;

namespace BraleLin.ViewModels
{
  class ViewPluginTabDecoratorViewModel : TabDecoratorViewModel<ViewPluginViewModel>
  {
    public ViewPluginTabDecoratorViewModel(Tuple<ViewPluginViewModel, PluginTabModel> creationContext)
      :base(creationContext)
    {
    }
  }
}
