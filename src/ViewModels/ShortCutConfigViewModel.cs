/*
 * Captures a key combination for one model that has a shortcut, reports which other source already
 * uses it, and assigns it to the model on demand. The constructor takes a clone of the model's
 * shortcut, so key presses only edit the copy. The model changes only when the assign command
 * runs. Each accepted key press rebuilds the copy and asks the combiner which source owns that
 * combination.
 */
using BraleLin.ShortCuts.Interfaces;
using Catel;
using Catel.Data;
using Catel.IoC;
using Catel.MVVM;
using System.Windows.Input;
using TitlePluginsInterfaces;
using BraleLin.Models;

namespace BraleLin.ViewModels
{
    internal class ShortCutConfigViewModel : ViewModelBase
    {
        public static readonly PropertyData ShortCutProperty = RegisterProperty(
            "ShortCut", typeof(ShortCutKey));
        public static readonly PropertyData ExistingModelNameProperty = RegisterProperty(
            "ExistingModelName", typeof(string));

        public ShortCutKey ShortCut
        {
            get { return GetValue<ShortCutKey>(ShortCutProperty); }
            private set { SetValue(ShortCutProperty, value); }
        }
        public string ExistingModelName
        {
            get { return GetValue<string>(ExistingModelNameProperty); }
            private set { SetValue(ExistingModelNameProperty, value); }
        }
        public Command<KeyEventArgs> KeyDownCommand { get; private set; }
        public Command AssignCommand { get; private set; }

        private IModelWithShortCut _model;
        private ShortCutsCombiner _shortCutsCombiner;

        public ShortCutConfigViewModel(IModelWithShortCut model, ShortCutsCombiner shortCutsCombiner)
        {
            Argument.IsNotNull(nameof(model), model);
            Argument.IsNotNull(nameof(shortCutsCombiner), shortCutsCombiner);

            _model = model;
            _shortCutsCombiner = shortCutsCombiner;

            ShortCut = (ShortCutKey)(_model?.ShortCut.Clone());

            AssignCommand = new Command(OnAssignCommandExecute, OnAssignCommandCanExecute);
            KeyDownCommand = new Command<KeyEventArgs>(OnKeyDownExecute, OnKeyDownCanExecute);
        }

        private bool OnKeyDownCanExecute(KeyEventArgs e)
        {
            return true;
        }

        private void OnKeyDownExecute(KeyEventArgs e)
        {
            // Backspace with no modifiers clears the shortcut to an empty ShortCutKey. It returns
            // before the event is marked handled and leaves ExistingModelName as it was.
            if (e.Key == Key.Back && Keyboard.Modifiers == ModifierKeys.None)
            {
                ShortCut = new ShortCutKey();
                return;
            }
            else if (e.Key != Key.LeftAlt && e.Key != Key.RightAlt && e.SystemKey != Key.LeftAlt && e.SystemKey != Key.RightAlt &&
                     e.Key != Key.LeftCtrl && e.Key != Key.RightCtrl && e.SystemKey != Key.LeftCtrl && e.SystemKey != Key.RightCtrl &&
                     e.Key != Key.LeftShift && e.Key != Key.RightShift && e.SystemKey != Key.LeftShift && e.SystemKey != Key.RightShift)
            {
                // Presses of Alt, Ctrl or Shift on their own are skipped, so a bare modifier never
                // becomes the shortcut. With Alt held, WPF reports Key.System and puts the real
                // key in SystemKey, so that key is used instead. Keyboard.Modifiers supplies the
                // held modifiers; for example, Ctrl+Shift+F gives F with Control and Shift.
                if (e.Key == Key.System)
                {
                    ShortCut = new ShortCutKey(e.SystemKey, Keyboard.Modifiers);
                }
                else
                {
                    ShortCut = new ShortCutKey(e.Key, Keyboard.Modifiers);
                }

                string existingName = _shortCutsCombiner.GetExistingSource(ShortCut);

                // A combination already owned by this same model is not a conflict, so the name is
                // blanked.
                ExistingModelName = existingName == _model.Name ? string.Empty : existingName;

            }


            // Marking the event handled keeps the pressed key from reaching other handlers.
            e.Handled = true;
        }

        private bool OnAssignCommandCanExecute()
        {
            // Enabled only when no other source owns the combination and the combination differs,
            // by !=, from the model's current shortcut.
            return string.IsNullOrEmpty(ExistingModelName) && (_model.ShortCut != ShortCut);
        }

        private void OnAssignCommandExecute()
        {
            _model.SetShortCut(ShortCut);
        }
    }
}
