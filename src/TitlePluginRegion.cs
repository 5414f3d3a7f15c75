/*
 * Drives playback of one output region: Start launches a worker thread that waits until the buffer
 * queue reports a backlog. It then takes ready buffers two at a time, hands each pair to every
 * registered player and returns the buffers to the free pool. Pause and stop requests arrive as
 * frame-numbered actions, which the action manager keeps in frame order, and the worker checks the
 * earliest one after each pair. Configuration calls are accepted only while stopped, and
 * on-the-fly calls only while not stopped. SetFifo and the players must therefore be set before
 * Start, because the worker reads the queue's wait handles as soon as it runs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TitlePluginsInterfaces;
using TitlePluginsInterfaces.Events;
using TitlePluginsInterfaces.Interfaces;
using static BraleLin.Models.PlaybackController;

namespace BraleLin
{
    internal class TitlePluginRegion : IPlaybackController, IFifoPlayer
    {
        #region Members
        /// <summary>
        /// Every frame pair goes to each player in list order. The list is changed only by the
        /// configuration methods, which refuse while playing; the worker locks it when it stops the
        /// players on a normal exit.
        /// </summary>
        private readonly List<IPlayer> _players = new List<IPlayer>();
        private ITitlePluginExt _titlePlugin;
        private IAnimator _animator;
        private Thread _regionRenderThread;
        /// <summary>
        /// Abort sets this event to end the worker's waits. Being manual-reset, it stays signalled
        /// for every later WaitAny until Start resets it.
        /// </summary>
        private readonly ManualResetEvent _regionRenderThreadStopEvent = new ManualResetEvent(false);
        /// <summary>
        /// Holds pending pause and stop requests ordered by frame; the worker only ever inspects
        /// the first one.
        /// </summary>
        private readonly TitlePluginRegionActionManager _actionMgr = new TitlePluginRegionActionManager();
        private MainWindow _mainWnd;
        private Fifo _regionFifo;
        /// <summary>
        /// A new source is created on each Start and cancelled by Abort; its token goes with every
        /// PlayFrame call.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Set by the worker when the take event arrives before playback begins.
        /// </summary>
        private bool _bTook;
        /// <summary>
        /// When true, the worker waits for a take before it plays any frame.
        /// </summary>
        private bool _bWaitTake;
        /// <summary>
        /// Auto-reset, so one Set releases a single waiting take and then clears itself.
        /// </summary>
        private readonly AutoResetEvent _takeEvent = new AutoResetEvent(false);
        #endregion

        #region Properties
        public ITitlePluginExt TitlePlugin
        {
            get
            {
                return _titlePlugin;
            }
            private set { _titlePlugin = value; }
        }

        public IAnimator Animator
        {
            get
            {
                return _animator;
            }
        }

        public enumPlaybackState PlaybackState { get; set; }

        public AutoResetEvent TakeEvent { get { return _takeEvent; } }

        public bool Took { get { return _bTook; } }
        /// <summary>
        /// Setting this to true clears Took, so a take from an earlier run is not mistaken for the
        /// new one. The worker reads the flag once, at its start, so it must be set before Start.
        /// </summary>
        public bool WaitTake
        {
            get
            {
                return _bWaitTake;
            }
            set
            {
                _bWaitTake = value;
                if (value)
                {
                    //clear take flag
                    _bTook = false;
                }
            }
        }
        #endregion

        #region IPlaybackController

        /// <summary>
        /// Only the window and the plugin are stored; processorCount, timerObject, fifoSize and
        /// fifoPool are not used here. Throws if playback is not stopped.
        /// </summary>
        public void Initialize(ITitlePluginExt plugin, int processorCount, object timerObject, int fifoSize, MainWindow wnd, FifoPool fifoPool)
        {
            CheckConfigurationOperationAllowance();
            _mainWnd = wnd;
            _titlePlugin = plugin;
        }
        /// <summary>
        /// Tears down through Abort, so the worker is signalled and joined and the state ends at
        /// Stop.
        /// </summary>
        public void Deinitialize()
        {
            Abort();
        }
        private void CheckConfigurationOperationAllowance(string msg = null)
        {
            if (PlaybackState != enumPlaybackState.Stop)
            {
                throw new InvalidOperationException(msg ?? "Playback has been started already");
            }
        }
        private void CheckOnFlyOperationAllowance(string msg = null)
        {
            if (PlaybackState == enumPlaybackState.Stop)
            {
                throw new InvalidOperationException(msg ?? "Playback hasn't been started");
            }
        }
        /// <summary>
        /// Stop path used from inside the worker thread. Unlike Abort, it neither signals nor joins
        /// the thread, because joining the current thread would block forever. It clears the thread
        /// reference so a later Start creates a new thread, then notifies the main window with the
        /// animator as sender.
        /// </summary>
        private void AbortInternal()
        {
            if (_animator != null)
            {
                // Exceptions from the animator are swallowed so that the state change and the
                // notification still happen.
                try { _animator.Abort(); }
                catch (Exception) { }
            }
            _regionRenderThread = null;
            PlaybackState = enumPlaybackState.Stop;
            _mainWnd?.OnTitleAnimationStopped(_animator, EventArgs.Empty);
        }
        /// <summary>
        /// Thread entry point. It starts every player, sets Play, runs the loop, and then stops
        /// every player and sets Stop, whether the loop returns or throws. When it throws, the
        /// thread reference is cleared, so a later Start creates a new thread, and the main window
        /// is told of the error.
        /// </summary>
        private static void RenderThreadStart(object obj)
        {
            TitlePluginRegion _this = obj as TitlePluginRegion;
            try
            {
                if (_this != null)
                {
                    _this._players.ForEach(p => p.Start());
                    _this.PlaybackState = enumPlaybackState.Play;

                    _this.RenderThread();

                    lock (_this._players)
                    {
                        _this._players.ForEach(p => p.Stop());
                    }
                    _this.PlaybackState = enumPlaybackState.Stop;
                }
            }
            catch (Exception e)
            {
                _this._regionRenderThread = null;
                _this._players.ForEach(p => p.Stop());
                _this.PlaybackState = enumPlaybackState.Stop;
                _this._mainWnd?.OnTitleAnimationError(_this._titlePlugin, new TitleAnimationErrorEventArgs(e));
            }
        }
        private void RenderThread()
        {
            int index = 0;

            // Index 0 is the queue's ready signal and index 1 is stop; the indexes are checked
            // against nRet below.
            WaitHandle[] eventsHasReady = new WaitHandle[]{
                                                            _regionFifo.HasReadyEvent,
                                                            _regionRenderThreadStopEvent
                                                         };

            WaitHandle[] eventsReadyToGo = new WaitHandle[]{
                                                                            _regionFifo.ReadyToGoEvent,
                                                                            _regionFifo.FullEvent,
                                                                            _regionRenderThreadStopEvent
                                                                       };

            WaitHandle[] eventTake = new WaitHandle[]{
                                                        _takeEvent,
                                                        _regionRenderThreadStopEvent
                                                     };
            int nRet = 0;
            // Blocks in 500 ms slices until a take (index 0) or a stop (index 1) arrives.
            if (_bWaitTake)
            {
                do
                {
                    nRet = WaitHandle.WaitAny(eventTake, 500);
                } while (nRet == WaitHandle.WaitTimeout);

                if (nRet == 0)//took
                {
                    _bTook = true;
                }
                else if (nRet == 1)//stop
                {
                    return;
                }
            }
            // Nothing is played until the queue reports ReadyToGo or Full, so playback starts with
            // a backlog. Index 2 means stop.
            do
            {
                nRet = WaitHandle.WaitAny(eventsReadyToGo, 500);
            } while (nRet == WaitHandle.WaitTimeout);

            if (nRet == 2) //stop event
            {
                return;
            }
            bool stopEventSignaled = false;
            TitlePluginRegionAction action = null;

            while (true)
            {
                // Each PlayFrame needs two ready buffers, so with one or none left the worker
                // waits for more. The first stop signal only sets the flag and allows another
                // pass. Because the stop event stays signalled, the next wait with nothing ready
                // returns it again and the worker exits. WaitAny reports the lowest signalled
                // index, so a ready signal takes precedence over stop.
                if (_regionFifo.ReadyBufferCount <= 1)
                {
                    nRet = WaitHandle.WaitAny(eventsHasReady, 500);
                    if (nRet == 1 && stopEventSignaled)
                    {
                        return; //stop event
                    }
                    else if (nRet == 1)
                    {
                        stopEventSignaled = true;
                    }
                }

                // With too few buffers to play, a pending stop whose frame has already been taken
                // from the queue ends playback here. A stop is therefore still honoured when the
                // queue runs dry.
                if (_regionFifo.ReadyBufferCount <= 1)
                {
                    action = _actionMgr.NextAction;
                    if (action != null && action.ActionType == TitlePluginRegionAction.enumActionType.Stop)
                    {
                        if (_regionFifo.LastReadyTakenFrame >= action.Frame)
                        {
                            _players.ForEach(p => p.Stop());
                            AbortInternal();
                            _actionMgr.RemoveAction(action);
                            return;
                        }
                    }
                }


                // Ready buffers are consumed in pairs. The checks below treat index, filled by
                // GetReadyBuffer, as the first frame of the pair and index + 1 as the second.
                while (_regionFifo.ReadyBufferCount > 1)
                {
                    var pReadyBuffer1 = _regionFifo.GetReadyBuffer(ref index);
                    if (pReadyBuffer1 != null)
                    {
                        var pReadyBuffer2 = _regionFifo.GetReadyBuffer();
                        if (pReadyBuffer2 != null)
                        {
                            // Every player gets the same pair together with the token that Abort
                            // cancels.
                            _players.ForEach(p => p.PlayFrame(_regionFifo.Width, _regionFifo.Height, 4,
                                                    pReadyBuffer1,
                                                    pReadyBuffer2,
                                                    _cts.Token));

                            action = _actionMgr.NextAction;

                            if (action != null && action.ActionType == TitlePluginRegionAction.enumActionType.Pause)
                            {
                                // A pause fires once the pair reaches its frame, like a stop. For
                                // example, with index 10, a pause at frame 10 or 11 fires after
                                // frames 10 and 11 are played, and one at frame 9, queued after that
                                // frame was played, fires there too instead of blocking the queue.
                                if ((index + 1) >= action.Frame)
                                {

                                    _players.ForEach(p => p.Pause());

                                    OnPaused(action.Frame);

                                    _actionMgr.RemoveAction(action);

                                    PlaybackState = enumPlaybackState.Pause;
                                }
                            }

                            if (action != null && action.ActionType == TitlePluginRegionAction.enumActionType.Stop)
                            {
                                // A stop fires once the second frame of the pair reaches it; >=
                                // lets a stop whose exact frame was skipped still take effect. For
                                // example, with index 10, a stop at frame 11 ends playback after
                                // frames 10 and 11.
                                if ((index + 1) >= action.Frame)
                                {
                                    _regionFifo.AddFreeBuffer(pReadyBuffer2);
                                    _regionFifo.AddFreeBuffer(pReadyBuffer1);
                                    _players.ForEach(p => p.Stop());
                                    AbortInternal();
                                    _actionMgr.RemoveAction(action);
                                    return;
                                }
                            }

                            // Buffers go back to the free pool after playing, the second first; a
                            // null second buffer still releases the first.
                            _regionFifo.AddFreeBuffer(pReadyBuffer2);
                        }

                        _regionFifo.AddFreeBuffer(pReadyBuffer1);
                    }
                }
            }
        }

        /// <summary>
        /// The stop event is reset and a new token is created before the thread starts, because a
        /// stop left signalled by the last Abort would end the worker at its first wait. The state
        /// is Play at once, so the animator may queue pauses and stops before the worker runs. A
        /// thread is created only when none is recorded, so calling Start while running only starts
        /// the animator again.
        /// </summary>
        public void Start()
        {
            _cts = new CancellationTokenSource();
            _regionRenderThreadStopEvent.Reset();
            PlaybackState = enumPlaybackState.Play;

            if (_animator != null)
            {
                _animator.Start(this);
            }

            if (_regionRenderThread == null)
            {
                _regionRenderThread = new Thread(RenderThreadStart);
                _regionRenderThread.Name = "RegionRenderThread";
                _regionRenderThread.Start(this);
            }
        }
        /// <summary>
        /// The animator is aborted and the token cancelled first, then the stop event wakes the
        /// worker. The worker gets 5 seconds to exit before Thread.Abort is tried. The state ends
        /// at Stop even if the join timed out.
        /// </summary>
        public void Abort()
        {
            if (_animator != null)
            {
                try { _animator.Abort(); }
                catch (Exception) { }
            }
            _cts?.Cancel();

            _regionRenderThreadStopEvent.Set();
            // The worker clears the field itself when it stops on a frame or fails, so it is read once.
            var regionRenderThread = _regionRenderThread;
            if (regionRenderThread != null)
            {
                if (!regionRenderThread.Join(5000))
                {
                    try
                    {
                        regionRenderThread.Abort();
                    }
                    catch
                    {

                    }
                }
                _regionRenderThread = null;
            }

            PlaybackState = enumPlaybackState.Stop;
        }
        /// <summary>
        /// Returns the animator's result, or true when there is no animator; the worker thread and
        /// the players are left untouched.
        /// </summary>
        public bool Stop()
        {
            return _animator == null ? true : _animator.Stop();
        }
        public void SetAnimator(IAnimator animator)
        {
            CheckConfigurationOperationAllowance();
            _animator = animator;
        }
        /// <summary>
        /// Adding a player that is already registered has no effect.
        /// </summary>
        public void AddPlayer(IPlayer player)
        {
            CheckConfigurationOperationAllowance();
            if (!_players.Contains(player))
            {
                _players.Add(player);
            }
        }
        public void RemovePlayer(IPlayer player)
        {
            CheckConfigurationOperationAllowance();
            _players.Remove(player);
        }
        public void RemoveAllPlayers()
        {
            CheckConfigurationOperationAllowance();
            _players.Clear();
        }
        #endregion

        #region Events

        public event EventHandler<TitleAnimationPausedEventArgs> Paused;
        public event EventHandler Unpaused;

        protected void OnPaused(int frameNumber)
        {
            Paused?.Invoke(this, new TitleAnimationPausedEventArgs(true, frameNumber));
        }
        protected void OnUnpaused()
        {
            Unpaused?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Methods
        /// <summary>
        /// Queues a pause that the worker applies when it plays that frame; throws when stopped.
        /// </summary>
        public void PauseAtFrame(int frameNumber)
        {
            CheckOnFlyOperationAllowance();
            _actionMgr.AddAction(new TitlePluginRegionAction(TitlePluginRegionAction.enumActionType.Pause, frameNumber));
        }
        /// <summary>
        /// Resumes every player at once; frameNumber is not used.
        /// </summary>
        public void UnpausedAtFrame(int frameNumber)
        {
            CheckOnFlyOperationAllowance();
            _players.ForEach(p => p.Unpause());
            OnUnpaused();
            PlaybackState = enumPlaybackState.Play;
        }
        /// <summary>
        /// Queues a stop that the worker applies once that frame is reached or already taken from
        /// the queue.
        /// </summary>
        public void StopAtFrame(int frameNumber)
        {
            CheckOnFlyOperationAllowance();
            _actionMgr.AddAction(new TitlePluginRegionAction(TitlePluginRegionAction.enumActionType.Stop, frameNumber));
        }

        /// <summary>
        /// Not guarded by the playback state. The worker captures the queue's wait handles when it
        /// starts, but it reads counts and buffers from this field on every pass.
        /// </summary>
        public void SetFifo(Fifo fifo)
        {
            _regionFifo = fifo;
        }


        #endregion
    }
}
