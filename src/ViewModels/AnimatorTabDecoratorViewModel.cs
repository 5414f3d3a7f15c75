/*
 * Pairs an animator view model with its plugin tab model, adding nothing to the base decorator.
 */
using System;

using BraleLin.Models;

namespace BraleLin.ViewModels
{
  class AnimatorTabDecoratorViewModel : TabDecoratorViewModel<AnimatorViewModel>
  {
    public AnimatorTabDecoratorViewModel(Tuple<AnimatorViewModel, PluginTabModel> creationContext)
      :base(creationContext)
    {
    }
  }
}
