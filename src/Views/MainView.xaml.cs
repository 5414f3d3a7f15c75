using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using BraleLin.ViewModels;
using Catel.IoC;
using Catel.MVVM;

namespace BraleLin.Views
{
    /// <summary>
    /// The main window over MainViewModel. Closing it goes through the view model's Close command,
    /// which stops working mode, asks to save and may keep the window open.
    /// </summary>
    internal partial class MainView : Window
    {
        private readonly MainViewModel _viewModel;
        private bool _closeAllowed;

        public MainView()
        {
            InitializeComponent();
            _viewModel = ServiceLocator.Default.ResolveType<IViewModelFactory>().CreateViewModel<MainViewModel>(null);
            _viewModel.Closed += (sender, e) =>
            {
                _closeAllowed = true;
                Close();
            };
            DataContext = _viewModel;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!_closeAllowed && !e.Cancel)
            {
                e.Cancel = true;
                Dispatcher.BeginInvoke(new Action(() => _viewModel.CloseCommand.Execute()));
            }
        }

        /// <summary>
        /// Rows of a tab's grid.
        /// </summary>
        public static readonly DependencyProperty RowsCountProperty = DependencyProperty.RegisterAttached(
            "RowsCount", typeof(int), typeof(MainView), new PropertyMetadata(0, (d, e) => Fill(((Grid)d).RowDefinitions, (int)e.NewValue)));

        public static int GetRowsCount(Grid grid) => (int)grid.GetValue(RowsCountProperty);

        public static void SetRowsCount(Grid grid, int value) => grid.SetValue(RowsCountProperty, value);

        /// <summary>
        /// Columns of a tab's grid.
        /// </summary>
        public static readonly DependencyProperty ColumnsCountProperty = DependencyProperty.RegisterAttached(
            "ColumnsCount", typeof(int), typeof(MainView), new PropertyMetadata(0, (d, e) => Fill(((Grid)d).ColumnDefinitions, (int)e.NewValue)));

        public static int GetColumnsCount(Grid grid) => (int)grid.GetValue(ColumnsCountProperty);

        public static void SetColumnsCount(Grid grid, int value) => grid.SetValue(ColumnsCountProperty, value);

        private static void Fill<TDefinition>(IList<TDefinition> definitions, int count) where TDefinition : new()
        {
            definitions.Clear();
            for (int i = 0; i < count; i++)
            {
                definitions.Add(new TDefinition());
            }
        }

        /// <summary>
        /// The preview and plug-in controls are single instances that several tabs show; the tab
        /// being shown takes the control (held in Tag) from the one shown before.
        /// </summary>
        private void SharedElementHost_Loaded(object sender, RoutedEventArgs e)
        {
            var host = (ContentControl)sender;
            if (host.Tag is FrameworkElement element && !ReferenceEquals(host.Content, element))
            {
                if (element.Parent is ContentControl previousHost)
                {
                    previousHost.Content = null;
                }
                host.Content = element;
            }
        }
    }
}
