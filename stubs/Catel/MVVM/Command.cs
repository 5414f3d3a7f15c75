// Stand-in for Catel's commands (Catel is not served by the package registry).
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Catel.MVVM
{
    public class Command : ICommand, IRaisableCommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public Command(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute()
        {
            return _canExecute?.Invoke() ?? true;
        }

        public void Execute()
        {
            if (CanExecute())
            {
                _execute();
            }
        }

        bool ICommand.CanExecute(object parameter) => CanExecute();

        void ICommand.Execute(object parameter) => Execute();

        public void RaiseCanExecuteChanged()
        {
            UiThread.Raise(CanExecuteChanged, this);
        }
    }

    public class Command<TParameter> : ICommand, IRaisableCommand
    {
        private readonly Action<TParameter> _execute;
        private readonly Func<TParameter, bool> _canExecute;

        public Command(Action<TParameter> execute, Func<TParameter, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(TParameter parameter)
        {
            return _canExecute?.Invoke(parameter) ?? true;
        }

        public void Execute(TParameter parameter)
        {
            if (CanExecute(parameter))
            {
                _execute(parameter);
            }
        }

        bool ICommand.CanExecute(object parameter) => CanExecute((TParameter)parameter);

        void ICommand.Execute(object parameter) => Execute((TParameter)parameter);

        public void RaiseCanExecuteChanged()
        {
            UiThread.Raise(CanExecuteChanged, this);
        }
    }

    /// <summary>
    /// Asks the view to query every command of a view model again.
    /// </summary>
    public class ViewModelCommandManager
    {
        private readonly object _viewModel;

        public ViewModelCommandManager(object viewModel)
        {
            _viewModel = viewModel;
        }

        public void InvalidateCommands(bool force = false)
        {
            foreach (var property in _viewModel.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => typeof(ICommand).IsAssignableFrom(p.PropertyType) && p.GetIndexParameters().Length == 0))
            {
                (property.GetValue(_viewModel) as IRaisableCommand)?.RaiseCanExecuteChanged();
            }
        }
    }

    internal interface IRaisableCommand
    {
        void RaiseCanExecuteChanged();
    }

    internal static class UiThread
    {
        /// <summary>
        /// Controls listen to CanExecuteChanged on the UI thread, whichever thread the change came from.
        /// </summary>
        public static void Raise(EventHandler handler, object sender)
        {
            if (handler != null)
            {
                RaiseOnDispatcher(handler, sender);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RaiseOnDispatcher(EventHandler handler, object sender)
        {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                handler(sender, EventArgs.Empty);
            else
                dispatcher.BeginInvoke(handler, sender, EventArgs.Empty);
        }
    }
}
