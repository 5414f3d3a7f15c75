// Stand-in for the title plug-in SDK's plug-in contracts: the members the program calls on its plug-ins.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace TitlePluginsInterfaces
{
    public interface ILogger
    {
        void LogText(string text);
        void LogException(Exception exception);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class IsTitlePluginAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class IsTitleViewPluginAttribute : Attribute
    {
    }

    public interface ITitleViewPlugin
    {
        string Name { get; }
        string Description { get; }
        void SetCurrentProjectPath(string projectPath);
        void Save(XmlElement element);
        void Load(XmlElement element);
        void ShowConfigDialog(Window owner, out bool ok);
        void GetView(out UserControl view);
        void FillView();
    }

    public interface ITitlePluginWithLogger
    {
        void SetLogger(ILogger logger);
    }

    public interface ITitlePluginWithGUI
    {
        void GetGUIControl(out UserControl control);
    }

    public interface ITitlePluginWithPreview
    {
        bool IsShowPreview();
        void ShowPreview(UserControl previewControl);
        void HidePreview();
    }

    public interface ITitlePluginWithShortCut
    {
        void GetSupportedShortCuts(List<Tuple<string, ShortCutKey>> shortCuts);
        void ProcessShortCut(ShortCutKey shortCut);
    }

    public interface ITitlePluginWithGPIEvents
    {
        void GetSupportedGPIEvents(List<Tuple<string, string>> gpiEvents);
        void ProcessGPIEvent(string gpiEventName);
    }

    public interface ITitleDataObject
    {
        void UnregisterAllTypes();
    }

    public interface ITitleDataObjectUser
    {
        void SetDataObject(ITitleDataObject dataObject);
    }

    public interface IGeneralDataObject
    {
        void RemoveFromAllUsers();
        void ResetState();
    }

    public interface IGeneralDataObjectUser
    {
        void AddDataObject(IGeneralDataObject dataObject);
    }

    public enum PluginState
    {
        Enabled,
        Hidden,
    }

    public class AbsentElementDesc
    {
        public string Name { get; set; }
        public bool Present { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public interface IXamlChecker
    {
        void CheckXAML(List<AbsentElementDesc> elements, ref PluginState state);
    }
}

namespace TitlePluginsInterfaces.Interfaces
{
    using TitlePluginsInterfaces.Events;

    public interface ITitlePlugin
    {
        string Name { get; }
        string Description { get; }
        bool FullScreenTitle { get; }
    }

    public interface ITitlePluginExt
    {
        string Name { get; }
        string Description { get; }
        bool FullScreenTitle { get; }
        bool SupportedRunTimeConfig { get; }
        void SetCurrentProjectPath(string projectPath);
        void Save(XmlElement element);
        void Load(XmlElement element);
        void ShowConfigDialog(Window owner, out bool ok);
        void ShowRunTimeConfigDialog(Window owner, bool beforeStart, out bool ok);
        void GetXamlFile(out string xamlFileName);
    }

    /// <summary>
    /// A title plug-in that renders frames into a FIFO from the pool and hands it to its player.
    /// </summary>
    public interface IAnimator
    {
        bool SupportedMultithreading { get; }
        void Initialize(int processorsNum, int fifoSize, FifoPool fifoPool);
        void Deinitialize();
        void Start(IFifoPlayer player);
        bool Stop();
        void Abort();
        void Take();

        event EventHandler TitleAnimationRun;
        event EventHandler TitleAnimationRunning;
        event EventHandler TitleAnimationStopping;
        event EventHandler TitleAnimationStopped;
        event EventHandler<TitleAnimationErrorEventArgs> TitleAnimationError;
        event EventHandler TitleAnimationNeedTake;
        event EventHandler<TitleAnimationFIFOStopEventArgs> TitleAnimationFIFOStop;
    }

    public interface ITimerUser
    {
        void SetTimerObject(object timerObject);
    }

    /// <summary>
    /// Writes frame pairs from a FIFO to an output.
    /// </summary>
    public interface IPlayer
    {
        void Start();
        void PlayFrame(uint width, uint height, uint bpp, byte[] pReadyBuffer1, byte[] pReadyBuffer2,
            System.Threading.CancellationToken ct);
        void Pause();
        void Unpause();
        void Stop();
    }

    /// <summary>
    /// What an animator is handed on Start: it receives the animator's FIFO and its frame-numbered
    /// pause and stop requests.
    /// </summary>
    public interface IFifoPlayer
    {
        event EventHandler<TitleAnimationPausedEventArgs> Paused;
        event EventHandler Unpaused;
        void SetFifo(Fifo fifo);
        void PauseAtFrame(int frameNumber);
        void UnpausedAtFrame(int frameNumber);
        void StopAtFrame(int frameNumber);
    }

    public interface IPlaybackController
    {
        void Start();
        void Abort();
        bool Stop();
        void AddPlayer(IPlayer player);
        void RemovePlayer(IPlayer player);
        void RemoveAllPlayers();
    }
}

namespace TitlePluginsInterfaces.Events
{
    public class TitleAnimationErrorEventArgs : EventArgs
    {
        public TitleAnimationErrorEventArgs(object tag)
        {
            Tag = tag;
        }

        public object Tag { get; }
    }

    public class TitleAnimationFIFOStopEventArgs : EventArgs
    {
        public TitleAnimationFIFOStopEventArgs(bool reset, int restFrames)
        {
            Reset = reset;
            RestFrames = restFrames;
        }

        public bool Reset { get; }

        public int RestFrames { get; }
    }

    public class TitleAnimationPausedEventArgs : EventArgs
    {
        public TitleAnimationPausedEventArgs(bool paused, int frameNumber)
        {
            Paused = paused;
            FrameNumber = frameNumber;
        }

        public bool Paused { get; }

        public int FrameNumber { get; }
    }

    public class TitleAnimationStopAtFrameEventArgs : EventArgs
    {
        public TitleAnimationStopAtFrameEventArgs(int frameNumber)
        {
            FrameNumber = frameNumber;
        }

        public int FrameNumber { get; }
    }
}
