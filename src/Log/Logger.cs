namespace BraleLin.Log
{
    using System;
    using System.IO;
    using Catel.IoC;
    using TitlePluginsInterfaces;

    /// <summary>
    /// Writes the program's and the plug-ins' messages, each after the time, to the log file.
    /// </summary>
    internal class Logger : ILogger, IDisposable
    {
        private readonly CustomTextListener _listener;

        public Logger()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            _listener = new CustomTextListener(FileName);
        }

        public static string FileName { get; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BraleLin", "BraleLin.log");

        public void LogText(string text)
        {
            lock (_listener)
            {
                _listener.Write(string.Empty); // the listener writes the time in its place
                _listener.WriteLine(text);
            }
        }

        public void LogException(Exception exception)
        {
            LogText(exception?.ToString());
        }

        public void Dispose()
        {
            _listener.Dispose();
        }
    }

    /// <summary>
    /// The one logger: the instance App registers for ILogger.
    /// </summary>
    internal static class LogManager
    {
        public static Logger Logger => (Logger)ServiceLocator.Default.ResolveType<ILogger>();
    }
}
