// Stand-in for Catel's UI services (Catel is not served by the package registry): dialogs found
// by naming convention, message boxes, file dialogs and the start-up arguments.
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Catel.MVVM;
using Catel.Windows;
using Microsoft.Win32;

namespace Catel.Services
{
    public enum MessageButton
    {
        OK = MessageBoxButton.OK,
        YesNoCancel = MessageBoxButton.YesNoCancel,
    }

    public enum MessageImage
    {
        Error = MessageBoxImage.Error,
        Question = MessageBoxImage.Question,
    }

    public enum MessageResult
    {
        None = MessageBoxResult.None,
        OK = MessageBoxResult.OK,
        Cancel = MessageBoxResult.Cancel,
        Yes = MessageBoxResult.Yes,
        No = MessageBoxResult.No,
    }

    public interface IUIVisualizerService
    {
        bool? ShowDialog<TViewModel>(object model = null) where TViewModel : IViewModel;
    }

    public interface IMessageService
    {
        Task<MessageResult> ShowAsync(string message, string caption, MessageButton button, MessageImage icon);
    }

    public interface IFileService
    {
        string Filter { get; set; }
        string FileName { get; set; }
        string InitialDirectory { get; set; }
        bool DetermineFile();
    }

    public interface IOpenFileService : IFileService
    {
    }

    public interface ISaveFileService : IFileService
    {
    }

    public interface IStartUpInfoProvider
    {
        string[] Arguments { get; }
    }

    /// <summary>
    /// Shows Views.XxxView for ViewModels.XxxViewModel as a modal dialog over the active window.
    /// </summary>
    public class UIVisualizerService : IUIVisualizerService
    {
        private readonly IViewModelFactory _viewModelFactory;

        public UIVisualizerService(IViewModelFactory viewModelFactory)
        {
            _viewModelFactory = viewModelFactory;
        }

        public bool? ShowDialog<TViewModel>(object model = null) where TViewModel : IViewModel
        {
            var viewModel = _viewModelFactory.CreateViewModel(typeof(TViewModel), model);
            var viewTypeName = typeof(TViewModel).FullName.Replace(".ViewModels.", ".Views.");
            viewTypeName = viewTypeName.Substring(0, viewTypeName.Length - "Model".Length);
            var viewType = typeof(TViewModel).Assembly.GetType(viewTypeName) ??
                throw new InvalidOperationException($"There is no view '{viewTypeName}'.");

            var constructor = viewType.GetConstructors()
                .FirstOrDefault(c => c.GetParameters().Length == 1 && c.GetParameters()[0].ParameterType.IsInstanceOfType(viewModel));
            var window = (Window)(constructor != null
                ? constructor.Invoke(new object[] { viewModel })
                : Activator.CreateInstance(viewType));
            window.DataContext = viewModel;
            window.Owner = Application.Current.GetActiveWindow();
            return window.ShowDialog();
        }
    }

    public class MessageService : IMessageService
    {
        public Task<MessageResult> ShowAsync(string message, string caption, MessageButton button, MessageImage icon)
        {
            return Application.Current.Dispatcher.InvokeAsync(() => (MessageResult)MessageBox.Show(
                Application.Current.GetActiveWindow(), message, caption, (MessageBoxButton)button, (MessageBoxImage)icon)).Task;
        }
    }

    public abstract class FileServiceBase : IFileService
    {
        public string Filter { get; set; }
        public string FileName { get; set; }
        public string InitialDirectory { get; set; }

        protected abstract FileDialog CreateDialog();

        public bool DetermineFile()
        {
            var dialog = CreateDialog();
            dialog.Filter = Filter;
            dialog.FileName = FileName;
            if (InitialDirectory != null)
            {
                dialog.InitialDirectory = InitialDirectory;
            }
            if (dialog.ShowDialog(Application.Current.GetActiveWindow()) != true)
            {
                return false;
            }
            FileName = dialog.FileName;
            return true;
        }
    }

    public class OpenFileService : FileServiceBase, IOpenFileService
    {
        protected override FileDialog CreateDialog() => new OpenFileDialog();
    }

    public class SaveFileService : FileServiceBase, ISaveFileService
    {
        protected override FileDialog CreateDialog() => new SaveFileDialog();
    }

    public class StartUpInfoProvider : IStartUpInfoProvider
    {
        public string[] Arguments => Environment.GetCommandLineArgs().Skip(1).ToArray();
    }
}
