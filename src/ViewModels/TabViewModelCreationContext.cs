/*
 * Carries the tab model, animators, view plugins and optional preview from which a TabViewModel
 * builds its elements; the tab model and both collections are required, while the preview may be
 * null.
 */
using System.Collections.Generic;
using System.Linq;
using Catel;
using BraleLin.Models;

namespace BraleLin.ViewModels
{
    /// <summary>
    /// The data needed to create a <see cref="TabViewModel"/>.
    /// </summary>
    internal class TabViewModelCreationContext
    {
        readonly TabModel _tabModel;
        readonly List<AnimatorViewModel> _animators;
        readonly List<ViewPluginViewModel> _viewPlugins;
        readonly PreviewViewModel _preview;

        public TabViewModelCreationContext(TabModel tabModel, 
            IReadOnlyCollection<AnimatorViewModel> animators, IReadOnlyCollection<ViewPluginViewModel> viewPlugins,
            PreviewViewModel preview)
        {
            Argument.IsNotNull("tabModel", tabModel);
            Argument.IsNotNull("animators", animators);
            Argument.IsNotNull("viewPlugins", viewPlugins);

            _tabModel = tabModel;
            // ToList copies the passed collections into new lists, so later changes to the
            // caller's collections do not change what this context hands out.
            _animators = animators.ToList();
            _viewPlugins = viewPlugins.ToList();
            // Not null-checked; TabViewModel adds the preview only when it is not null.
            _preview = preview;
        }

        public TabModel TabModel
        {
            get { return _tabModel; }
        }

        public IReadOnlyCollection<AnimatorViewModel> Animators
        {
            get { return _animators; }
        }

        public IReadOnlyCollection<ViewPluginViewModel> ViewPlugins
        {
            get { return _viewPlugins; }
        }

        public PreviewViewModel Preview
        {
            get { return _preview; }
        }
    }
}
