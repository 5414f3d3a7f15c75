/*
 * Runs the application as a single instance, builds the service container before any window
 * appears, and turns any unhandled exception into a message, a log entry and a shutdown. Main
 * starts the app only if it can take a named system mutex at once; a second process gets a message
 * box instead. OnStartup registers the services as singletons in Catel's default ServiceLocator,
 * so every resolve of a type returns one shared instance. Two factories read Current.MainWindow
 * when they run, which ties their first resolve to the main window's lifetime. OnExit disposes the
 * shared logger last.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Catel.IoC;
using BraleLin.GPIEvents.Implementations;
using BraleLin.Log;
using BraleLin.Models;
using BraleLin.ShortCuts.Implementations;
using TitlePluginsInterfaces;

using Trace=System.Diagnostics.Trace;

namespace BraleLin
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    internal partial class App : Application
    {
        /// <summary>
        /// Named mutex shared across processes; it is created with initial ownership requested, so
        /// the process that creates it already holds it when Main runs.
        /// </summary>
        private static Mutex mutex = new Mutex(true, "BraleLin_SingleInstanceMutex");

        [STAThread]
        public static void Main()
        {
            // A zero timeout makes this a test rather than a wait: it succeeds if this thread
            // already owns the mutex or it is free, and fails at once if another process holds it.
            if (mutex.WaitOne(TimeSpan.Zero, true))
            {
                App app = new App();
                app.InitializeComponent();
                // Run blocks until the application shuts down, so the mutex is released only after
                // the app has fully closed.
                app.Run();
                mutex.ReleaseMutex();
            }
            else
            {
                MessageBox.Show("Only one instance at a time!", "BraleLin", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            IServiceLocator serviceLocator = ServiceLocator.Default;

            // Logs the full name of any type the locator cannot resolve, which makes missing
            // registrations visible in trace output instead of failing silently.
            serviceLocator.MissingType += ServiceLocator_MissingType;

            serviceLocator.RegisterType<ShortCutsCombiner, ShortCutsCombiner>(RegistrationType.Singleton);

            // The factory reads Current.MainWindow when it runs, not at registration, so
            // ShortCutManager should only be resolved once the main window is set; as a singleton,
            // the window seen on first resolve is kept.
            serviceLocator.RegisterType(typeof (ShortCutManager),
                    (x) => {
                        return new ShortCutManager(Current.MainWindow);
                    }, 
                    null, 
                    RegistrationType.Singleton);

            serviceLocator.RegisterType<ILogger, Logger>(RegistrationType.Singleton);
            serviceLocator.RegisterType<BraleLin.Services.Interfaces.IColorDialogService, BraleLin.Services.Implementations.ColorDialogService>(RegistrationType.Singleton);
            serviceLocator.RegisterType<PlayersBuilder, PlayersBuilder>(RegistrationType.Singleton);
            serviceLocator.RegisterType<PlaybackControllerBuilder, PlaybackControllerBuilder>(RegistrationType.Singleton);
            serviceLocator.RegisterType<AnimatorInitializer, AnimatorInitializer>(RegistrationType.Singleton);
            serviceLocator.RegisterType<SLBoardsManager, SLBoardsManager>(RegistrationType.Singleton);

            serviceLocator.RegisterType<SpecialButtonsRepository, SpecialButtonsRepository>(RegistrationType.Singleton);

            serviceLocator.RegisterType<SpecialButtonsProcessor, SpecialButtonsProcessor>(RegistrationType.Singleton);

            // Like ShortCutManager, this binds to whatever Current.MainWindow is on first resolve,
            // so resolving it before the main window exists would capture that earlier state for
            // the singleton's lifetime.
            serviceLocator.RegisterType(typeof (GPIEventManager),
                x => {
                    return new GPIEventManager(Current.MainWindow);
                },
                null,
                RegistrationType.Singleton
            );

            serviceLocator.RegisterType<TitlePluginManager, TitlePluginManager>(RegistrationType.Singleton);

            serviceLocator.RegisterType<PluginModelBuilder, PluginModelBuilder>(
                RegistrationType.Singleton);
            serviceLocator.RegisterType<PluginTabAssociator, PluginTabAssociator>(
                RegistrationType.Singleton);
            serviceLocator.RegisterType<PluginModelRepository, PluginModelRepository>(
                RegistrationType.Singleton);
            serviceLocator.RegisterType<TabModelRepository, TabModelRepository>(
                RegistrationType.Singleton);
            // Built through a factory because the constructor needs the group count argument,
            // which the generic registration cannot supply.
            serviceLocator.RegisterType(typeof (PluginGroupRepository),
                (x) => {
                    return new PluginGroupRepository(PluginGroupRepository.DefaultGroupCount);
                },
                null,
                RegistrationType.Singleton);
            serviceLocator.RegisterType<MainModel, MainModel>(RegistrationType.Singleton);
            serviceLocator.RegisterType<FifoPool, FifoPool>(
                RegistrationType.Singleton);

            serviceLocator.RegisterType<OptionsModel, OptionsModel>(
                RegistrationType.Singleton);

            serviceLocator.RegisterType<GridModel, GridModel>(
                RegistrationType.Singleton);

            serviceLocator.RegisterType<PreviewModel, PreviewModel>(
                RegistrationType.Singleton);

            // All registrations come before base.OnStartup so that anything the startup sequence
            // creates can already resolve these services.
            base.OnStartup(e);
        }

        private void ServiceLocator_MissingType(
            object sender, 
            MissingTypeEventArgs e)
        {
            // The null-conditional operators keep the handler from throwing when the event args or
            // the interface type is missing; null is written in that case.
            Trace.WriteLine(e?.InterfaceType?.FullName);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            // The logger is disposed after base.OnExit so that anything logged during the
            // framework's exit handling still reaches it.
            LogManager.Logger.Dispose();
        }

        private void CurrentDomain_UnhandledException(object sender, 
            UnhandledExceptionEventArgs e)
        {
            MessageBox.Show("Unhandled exception occurred. Application will be close.", 
                        "BraleLin", 
                        MessageBoxButton.OK, 
                        MessageBoxImage.Hand);
            // ExceptionObject is typed as object; if it is not an Exception, the cast yields null
            // and that null is what gets logged.
            LogManager.Logger.LogException(e.ExceptionObject as Exception);
            Current.Shutdown();
        }

        private void Current_DispatcherUnhandledException(object sender, 
            DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show("Dispatcher Unhandled exception occurred. Application will be close.",
                        "BraleLin",
                        MessageBoxButton.OK,
                        MessageBoxImage.Hand);


            // The message box is shown before logging, so the entry is written only after the user
            // dismisses it.
            LogManager.Logger.LogException(e.Exception);

            Current.Shutdown();
        }
    }
}
