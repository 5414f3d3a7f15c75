// Plain stand-in for an external title plug-in: an animator that fills its FIFO with plain frames
// until it is stopped, so the program's playback path has something to play.
using System;
using System.Threading;
using System.Windows;
using System.Xml;
using TitlePluginsInterfaces;
using TitlePluginsInterfaces.Events;
using TitlePluginsInterfaces.Interfaces;

namespace PlainTitlePlugins
{
    [IsTitlePlugin]
    public class PlainTitleAnimator : ITitlePluginExt, IAnimator, ICloneable
    {
        private const uint s_width = 720;
        private const uint s_height = 576;
        private const int s_bufferWaitTimeout = 100; // in ms

        private FifoPool _fifoPool;
        private Fifo _fifo;
        private Thread _renderThread;
        private volatile bool _stopRequested;
        private volatile bool _abortRequested;

        public string Name => "Plain title";
        public string Description => "Stand-in animator that plays plain frames.";
        public bool FullScreenTitle => false;
        public bool SupportedRunTimeConfig => false;
        public bool SupportedMultithreading => false;

        public event EventHandler TitleAnimationRun;
        public event EventHandler TitleAnimationRunning;
        public event EventHandler TitleAnimationStopping;
        public event EventHandler<TitleAnimationErrorEventArgs> TitleAnimationError;
#pragma warning disable CS0067 // The plain animator ends through StopAtFrame and needs no take.
        public event EventHandler TitleAnimationStopped;
        public event EventHandler TitleAnimationNeedTake;
        public event EventHandler<TitleAnimationFIFOStopEventArgs> TitleAnimationFIFOStop;
#pragma warning restore CS0067

        public void SetCurrentProjectPath(string projectPath)
        {
        }

        public void Save(XmlElement element)
        {
        }

        public void Load(XmlElement element)
        {
        }

        public void ShowConfigDialog(Window owner, out bool ok)
        {
            ok = true;
        }

        public void ShowRunTimeConfigDialog(Window owner, bool beforeStart, out bool ok)
        {
            ok = true;
        }

        public void GetXamlFile(out string xamlFileName)
        {
            xamlFileName = string.Empty;
        }

        public object Clone()
        {
            return new PlainTitleAnimator();
        }

        public void Initialize(int processorsNum, int fifoSize, FifoPool fifoPool)
        {
            _fifoPool = fifoPool;
        }

        public void Deinitialize()
        {
            Abort();
            _fifoPool = null;
            _fifo = null;
        }

        /// <summary>
        /// Hands its FIFO, emptied, to the player, then writes frames into it on a thread of its own.
        /// </summary>
        public void Start(IFifoPlayer player)
        {
            Abort();
            var fifo = _fifo = _fifo ?? _fifoPool.GetFifo(s_width, s_height);
            fifo.Reset();
            player.SetFifo(fifo);
            _stopRequested = false;
            _abortRequested = false;
            TitleAnimationRunning?.Invoke(this, EventArgs.Empty);
            _renderThread = new Thread(() => Render(player, fifo)) { Name = "PlainTitleRender", IsBackground = true };
            _renderThread.Start();
        }

        /// <summary>
        /// Ends the animation after the frames already written: the player stops at the last one.
        /// </summary>
        public bool Stop()
        {
            TitleAnimationStopping?.Invoke(this, EventArgs.Empty);
            _stopRequested = true;
            return true;
        }

        /// <summary>
        /// Stops writing frames at once; the playback controller drops the rest.
        /// </summary>
        public void Abort()
        {
            _abortRequested = true;
            if (_renderThread != Thread.CurrentThread)
            {
                _renderThread?.Join();
            }
            _renderThread = null;
        }

        public void Take()
        {
        }

        private void Render(IFifoPlayer player, Fifo fifo)
        {
            int frame = 0;
            try
            {
                // A stop still completes the pre-roll and the last frame pair, which the player needs.
                while (!_abortRequested && (!_stopRequested || frame % 2 != 0 || !fifo.ReadyToGoEvent.WaitOne(0)))
                {
                    var buffer = fifo.GetFreeBuffer(s_bufferWaitTimeout);
                    if (buffer == null)
                    {
                        continue;
                    }
                    FillFrame(buffer, frame);
                    fifo.AddReadyBuffer(buffer, frame);
                    if (++frame == fifo.Size)
                    {
                        TitleAnimationRun?.Invoke(this, EventArgs.Empty);
                    }
                }
                if (_stopRequested && !_abortRequested)
                {
                    player.StopAtFrame(frame - 1);
                }
            }
            catch (Exception e)
            {
                TitleAnimationError?.Invoke(this, new TitleAnimationErrorEventArgs(e));
            }
        }

        /// <summary>
        /// An opaque BGRA frame whose blue level follows the frame number.
        /// </summary>
        private static void FillFrame(byte[] buffer, int frame)
        {
            byte blue = (byte)(128 + frame % 128);
            for (int i = 0; i < buffer.Length; i += 4)
            {
                buffer[i] = blue;
                buffer[i + 1] = 0;
                buffer[i + 2] = 0;
                buffer[i + 3] = 255;
            }
        }
    }
}
