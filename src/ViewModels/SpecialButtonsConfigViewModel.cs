/*
 * Edits the special buttons held in a repository, showing a shortcut editor and a GPI event choice
 * for the selected button. Selecting a button builds a fresh ShortCutConfigViewModel through the
 * view model factory, with that button as its context, and loads the button's event name. Setting
 * GPIEventName writes the value into the selected button at once, so there is no separate apply
 * step. The event list is the handler's event names with an empty entry in front.
 */
using BraleLin.Models;
using Catel;
using Catel.Data;
using Catel.IoC;
using Catel.MVVM;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;
using BraleLin.GPIEvents.Implementations;


namespace BraleLin.ViewModels
{
    internal class SpecialButtonsConfigViewModel : ViewModelBase
    {
        public static readonly PropertyData SpecBtnsRepoProperty = RegisterProperty(
            nameof(SpecBtnsRepo), typeof(SpecialButtonsRepository));
        public static readonly PropertyData SelectedButtonProperty = RegisterProperty(
            nameof(SelectedButton), typeof(SpecialButtonModel), null,
            (viewmodel, args) => ((SpecialButtonsConfigViewModel)viewmodel).OnSelectedButtonChanged()
            );
        public static readonly PropertyData ShortCutConfigViewModel4SelectedButtonProperty =
            RegisterProperty(nameof(ShortCutConfigViewModel4SelectedButton), typeof(ShortCutConfigViewModel));
        public static readonly PropertyData GPIEventNameProperty = RegisterProperty(
            nameof(GPIEventName), typeof(string));

        /// <summary>
        /// Catel treats this property as the view model's model.
        /// </summary>
        [Model]
        public SpecialButtonsRepository SpecBtnsRepo
        {
            get { return GetValue<SpecialButtonsRepository>(SpecBtnsRepoProperty); }
            private set { SetValue(SpecBtnsRepoProperty, value); }
        }

        public IReadOnlyCollection<SpecialButtonModel> Buttons
        {
            get { return SpecBtnsRepo.SpecialButtons; }
        }

        public SpecialButtonModel SelectedButton
        {
            get { return GetValue<SpecialButtonModel>(SelectedButtonProperty); }
            set { SetValue(SelectedButtonProperty, value); }
        }

        private void OnSelectedButtonChanged()
        {
            // A new shortcut editor is created for each selection, so the state it captures
            // belongs to the chosen button.
            ShortCutConfigViewModel4SelectedButton = _vmFactory.CreateViewModel<ShortCutConfigViewModel>(SelectedButton);
            // Going through the property setter also calls SetGPIEvent on the new button, passing
            // the name it already holds.
            GPIEventName = SelectedButton.GPIEventName;
        }

        public ShortCutConfigViewModel ShortCutConfigViewModel4SelectedButton
        {
            get { return GetValue<ShortCutConfigViewModel>(ShortCutConfigViewModel4SelectedButtonProperty); }
            set { SetValue(ShortCutConfigViewModel4SelectedButtonProperty, value); }
        }

        private IViewModelFactory _vmFactory;

        private readonly ObservableCollection<string> _availableGPIEvents;

        public IReadOnlyCollection<string> AvailableGPIEvents => _availableGPIEvents;

        public string GPIEventName
        {
            get { return GetValue<string>(GPIEventNameProperty); }
            set
            {
                SetValue(GPIEventNameProperty, value);
                // Applies the choice to the selected button immediately, including the empty
                // entry.
                SelectedButton.SetGPIEvent(value);
            }
        }


        public SpecialButtonsConfigViewModel(SpecialButtonsRepository specBtnsRepo, IViewModelFactory vmFactory)
        {
            Argument.IsNotNull(nameof(specBtnsRepo), specBtnsRepo);
            Argument.IsNotNull(nameof(vmFactory), vmFactory);

            Title = "Special buttons config";

            _vmFactory = vmFactory;

            SpecBtnsRepo = specBtnsRepo;

            // When a button exists, this runs OnSelectedButtonChanged, so _vmFactory must already
            // be assigned.
            SelectedButton = SpecBtnsRepo.SpecialButtons.FirstOrDefault();



            List<string> events = GPIEventHandler.GPIEventNames();
            // The empty string at index 0 gives the picker an entry for no GPI event.
            events.Insert(0, "");
            _availableGPIEvents = new ObservableCollection<string>(events);
        }

    }
}
