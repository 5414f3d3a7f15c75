/*
 * Drives one region's playback. Start hands the controller to the animator, shows the preview and
 * starts a named background thread. That thread waits for the frame FIFO passed in through SetFifo
 * and, if needed, for a Take. It then feeds ready buffers in pairs to every registered player
 * until a stop action, an abort or an error ends it. PauseAtFrame and StopAtFrame queue
 * frame-numbered actions that are checked after each pair is played. Animator events update the
 * animator, take and playback states, which raise change events on whichever thread sets them,
 * including the render thread. Players and the animator can only be changed while playback is
 * stopped.
 */
using Catel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TitlePluginsInterfaces;
using TitlePluginsInterfaces.Events;
using TitlePluginsInterfaces.Interfaces;


namespace BraleLin.Models
{
    /// <summary>
    /// This is an implementation of external playback controller interface for SL board regions playback processing
    /// </summary>
    internal class PlaybackController :  IPlaybackController, IFifoPlayer
    {
        #region Private        
        /// <summary>
        /// Region animator reference
        /// </summary>
        IAnimator _animator = null;
        /// <summary>
        /// Preview control reference
        /// </summary>
        PreviewControl _previewControl;
        /// <summary>
        /// Region frames rendering thread
        /// </summary>
        Thread _regionRenderThread = null;
        /// <summary>
        /// Player's frames FIFO
        /// </summary>
        Fifo _regionFifo = null;
        /// <summary>
        /// Playback controller players
        /// </summary>
        List<IPlayer> _players = new List<IPlayer>();
        /// <summary>
        /// Event used to stop frames rendering thread
        /// </summary>
        ManualResetEvent _regionRenderThreadStopEvent = new ManualResetEvent(false);
        /// <summary>
        /// Controller actions manager (manages "Pause / Stop" operations)
        /// </summary>
        TitlePluginRegionActionManager _actionMgr = new TitlePluginRegionActionManager();
        /// <summary>
        /// Event used to control region playback "Take" operation
        /// </summary>
        ManualResetEvent _takeEvent = new ManualResetEvent(false);
        /// <summary>
        /// Event use to cancel current playback operation
        /// </summary>
        CancellationTokenSource _cts = null;
        /// <summary>
        /// Current playback state
        /// </summary>
        enumPlaybackState _playbackState = enumPlaybackState.Stop;
        /// <summary>
        /// Current animator state
        /// </summary>
        enumAnimatorState _animatorState = enumAnimatorState.Stopped;
        /// <summary>
        /// Region "Take" state
        /// </summary>
        private enumTakeState _takeState = enumTakeState.NotSupported;
        /// <summary>
        /// Tells controller to wait for "Take" operation
        /// </summary>
        private bool _bWaitTake = false;
        #endregion

        #region Enumerations
        /// <summary>
        /// Animator states
        /// </summary>
        public enum enumAnimatorState
        {
            /// <summary>
            /// Only the animator event handlers, ResetStates and a failing render thread assign
            /// these. Stopping, Running, Run and Error come from the matching TitleAnimation events,
            /// Error also from the render thread, and Stopped is set only by ResetStates, which runs
            /// from Abort.
            /// </summary>
            Stopped = 0,
            Stopping = 1,
            Running = 2,
            Run = 3,
            Error = 4,
        }
        /// <summary>
        /// Playback states
        /// </summary>
        public enum enumPlaybackState
        {
            /// <summary>
            /// Play is set when the render thread starts and by UnpausedAtFrame. Pause is set when
            /// a queued pause action is reached. Stop is set when the thread ends, by AbortInternal
            /// and by ResetStates.
            /// </summary>
            Stop = 0,
            Play = 1,
            Pause = 2,
        }
        /// <summary>
        /// "Take" states
        /// </summary>
        public enum enumTakeState
        {
            /// <summary>
            /// NotSupported means no preview-capable animator or no preview control. Every other
            /// value also turns WaitTake on, through the TakeState setter.
            /// </summary>
            NotSupported = 0,
            Idle = 1,
            WaitForTake = 2,
            Taken = 3,
        }
        #endregion

        #region Events
        /// <summary>
        /// Event fired when animator changes its state
        /// </summary>
        public event EventHandler AnimatorStateChanged;
        /// <summary>
        /// Animator state change event notifier
        /// </summary>
        protected void OnAnimatorStateChanged()
        {
            // Handlers run on the thread that changed the state, which can be the render thread or
            // the animator's event thread, not necessarily the UI thread.
            AnimatorStateChanged?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Event fired when "Take" state is changed
        /// </summary>
        public event EventHandler TakeStateChanged;
        /// <summary>
        /// "Take" state change event notifier
        /// </summary>
        protected void OnTakeStateChanged()
        {
            TakeStateChanged?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Event fired when playback state is changed
        /// </summary>
        public event EventHandler PlaybackStateChanged;
        /// <summary>
        /// Playback state change event notifier
        /// </summary>
        protected void OnPlaybackStateChanged()
        {
            PlaybackStateChanged?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Event fired on FIFO STOP event
        /// </summary>
        public event EventHandler FIFOStopChanged;
        /// <summary>
        /// FIFO Stop event notifier
        /// </summary>
        /// <param name="reset">true if FIFO needs to be reset during STOP</param>
        /// <param name="rest_frames">number of left frames</param>
        protected void OnFIFOStopChanged(bool reset, int rest_frames)
        {
            // Forwards the animator's FIFO stop notification unchanged, so subscribers get the
            // same reset flag and remaining frame count.
            FIFOStopChanged?.Invoke(this, new TitleAnimationFIFOStopEventArgs(reset, rest_frames));
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns or sets region animator object
        /// </summary>
        private IAnimator Animator
        {
            get
            {
                return _animator;
            }

            set
            {
                // The old animator's handlers are detached before the field changes, so a replaced
                // or cleared animator can no longer drive this controller's states.
                UnsubscribeFromAnimatorEvents();
                _animator = value;
                SubscribeToAnimatorEvents();
                // Take support depends on both the animator and PreviewControl, so Initialize must
                // assign PreviewControl before Animator for this check to see it.
                CheckForPreviewSupport();
            }
        }
        /// <summary>
        /// Returns or sets animation preview control reference
        /// </summary>
        private PreviewControl PreviewControl
        {
            get
            {
                return _previewControl;
            }

            set
            {
                _previewControl = value;
            }
        }
        /// <summary>
        /// Returns or sets current playback state
        /// </summary>
        public enumPlaybackState PlaybackState
        {
            get
            {
                return _playbackState;
            }

            private set
            {
                // Assigning the same state again raises no event.
                if (_playbackState != value)
                {
                    _playbackState = value;
                    OnPlaybackStateChanged();
                }
            }
        }
        /// <summary>
        /// Returns or set current animator state
        /// </summary>
        public enumAnimatorState AnimatorState
        {
            get
            {
                return _animatorState;
            }
            private set
            {
                if (_animatorState != value)
                {
                    _animatorState = value;
                    OnAnimatorStateChanged();
                }
            }
        }
        /// <summary>
        /// Returns error, if animator is in the <see cref="enumAnimatorState.Error"/> state
        /// </summary>
        public Exception AnimatorErrorException { get; private set; } = null;
        /// <summary>
        /// Returns or sets current "Take" state
        /// </summary>
        public enumTakeState TakeState
        {
            get
            {
                return _takeState;
            }
            private set
            {
                // Unlike the other state setters, this one raises TakeStateChanged on every
                // assignment, even if the value is unchanged.
                _takeState = value;
                OnTakeStateChanged();

                // Any supported state (Idle, WaitForTake or Taken) makes the next render thread
                // run block until Take; NotSupported clears the wait.
                WaitTake = (_takeState != enumTakeState.NotSupported);
            }
        }
        /// <summary>
        /// Returns or sets <see cref="IPlaybackController.WaitTake"/> flag used to wiat for "Take" operation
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
            }
        }
        #endregion

        /// <summary>
        /// Check animator for "Take" support
        /// </summary>
        private void CheckForPreviewSupport()
        {
            var animatorWithPreview = Animator as TitlePluginsInterfaces.ITitlePluginWithPreview;
            // Take is offered only when the animator implements ITitlePluginWithPreview, a preview
            // control is set, and the animator reports that preview is shown.
            if (animatorWithPreview == null || PreviewControl == null)
                TakeState = enumTakeState.NotSupported;
            else
                TakeState = animatorWithPreview.IsShowPreview() ? enumTakeState.Idle : enumTakeState.NotSupported;
        }
        /// <summary>
        /// Performs "Take" operation on animator and signals waiting rendering thread
        /// </summary>
        public void Take()
        {     
            // The animator is told first, then the event releases a render thread blocked in its
            // WaitForTake loop. The event is manual-reset, so it stays set until ResetStates
            // clears it.
            _animator?.Take();
            _takeEvent.Set();
        }
        private void ResetStates()
        {
            PlaybackState = enumPlaybackState.Stop;
            AnimatorState = enumAnimatorState.Stopped;
            // An unsupported take stays unsupported. Any other take state goes back to Idle, which
            // keeps WaitTake on for the next Start.
            TakeState = TakeState == enumTakeState.NotSupported ? enumTakeState.NotSupported : enumTakeState.Idle;
            // Clearing the take event and pending pause or stop actions keeps an old Take or stop
            // frame from affecting the next playback.
            _takeEvent.Reset();
            _actionMgr.Clear();
        }
        #region IPlaybackController interface implementation

        public void Initialize(IAnimator animator, PreviewControl previewControl)
        {
            if (animator == null)
            {
                throw new ArgumentNullException("animator");
            }
            // Throws InvalidOperationException unless playback is stopped, so the animator is
            // never swapped during a run.
            CheckConfigurationOperationAllowance();
            PreviewControl = previewControl;
            Animator = animator;
        }
        public void Deinitialize()
        {
            // Abort stops the thread and resets states first; clearing Animator then unsubscribes
            // its events and sets TakeState to NotSupported.
            Abort();
            PreviewControl = null;
            Animator = null;
        }
        private void Animator_TitleAnimationStopping(object sender, EventArgs e)
        {
            
            AnimatorState = enumAnimatorState.Stopping;
        }
        private void Animator_TitleAnimationStopped(object sender, EventArgs e)
        {
            // An animator that reports it has stopped triggers the full Abort: the render thread
            // is stopped and joined, states are reset and the preview is hidden.
            Abort();
        }
        private void Animator_TitleAnimationRunning(object sender, EventArgs e)
        {
            AnimatorState = enumAnimatorState.Running;
        }
        private void Animator_TitleAnimationRun(object sender, EventArgs e)
        {
            AnimatorState = enumAnimatorState.Run;
        }
        void Animator_TitleAnimationError(object sender, TitleAnimationErrorEventArgs e)
        {
            // Error holds the Tag only when it is an Exception; otherwise, or with null event
            // args, AnimatorErrorException becomes null.
            AnimatorErrorException = e?.Tag as Exception;
            AnimatorState = enumAnimatorState.Error;
        }

        private void Animator_TitleAnimationNeedTake(object sender, EventArgs e)
        {
            // Take is triggered by the animator itself, with the same effect as an external Take
            // call.
            Take();
        }
        private void Animator_TitleAnimationFIFOStop(object sender, TitleAnimationFIFOStopEventArgs e)
        {
            OnFIFOStopChanged(e.Reset, e.RestFrames);
        }
        private void StartPreview()
        {
            var animatorWithPreview = _animator as TitlePluginsInterfaces.ITitlePluginWithPreview;
            if (animatorWithPreview != null)
            {
                // The preview is shown only when the animator both supports preview and reports it
                // should be visible.
                if (animatorWithPreview.IsShowPreview())
                    animatorWithPreview.ShowPreview(PreviewControl);
            }
        }
        private void StopPreview()
        {
            var animatorWithPreview = _animator as TitlePluginsInterfaces.ITitlePluginWithPreview;
            // The preview is hidden only when a control was given, which matches the rule that
            // Take support needs a control.
            if (animatorWithPreview != null && PreviewControl != null)
            {
                animatorWithPreview.HidePreview();                               
            }
        }
        void SubscribeToAnimatorEvents()
        {
            //
            // Subscribe to events
            //                        
            if (_animator != null)
            {
                // Each handler attached here has a matching detach in
                // UnsubscribeFromAnimatorEvents. The Animator setter always pairs them, so a
                // handler is never attached twice.
                _animator.TitleAnimationRun += Animator_TitleAnimationRun;
                _animator.TitleAnimationRunning += Animator_TitleAnimationRunning;
                _animator.TitleAnimationStopped += Animator_TitleAnimationStopped;
                _animator.TitleAnimationStopping += Animator_TitleAnimationStopping;
                _animator.TitleAnimationError += Animator_TitleAnimationError;
                _animator.TitleAnimationNeedTake += Animator_TitleAnimationNeedTake;
                _animator.TitleAnimationFIFOStop += Animator_TitleAnimationFIFOStop;
            }
        }
        private void UnsubscribeFromAnimatorEvents()
        {
            if (_animator != null)
            {
                _animator.TitleAnimationRun -= Animator_TitleAnimationRun;
                _animator.TitleAnimationRunning -= Animator_TitleAnimationRunning;
                _animator.TitleAnimationStopped -= Animator_TitleAnimationStopped;
                _animator.TitleAnimationStopping -= Animator_TitleAnimationStopping;
                _animator.TitleAnimationError -= Animator_TitleAnimationError;
                _animator.TitleAnimationNeedTake -= Animator_TitleAnimationNeedTake;
                _animator.TitleAnimationFIFOStop -= Animator_TitleAnimationFIFOStop;
            }
        }
        /// <summary>
        /// Perform some internal check to verify configuration changes can be applied successfully, or not
        /// </summary>
        void CheckConfigurationOperationAllowance(string msg = null)
        {
            if (PlaybackState != enumPlaybackState.Stop)
            {
                // A caller-supplied message replaces the default text.
                throw new InvalidOperationException(msg ?? "Playback has been started already");
            }
        }
        /// <summary>
        /// Internal playback stop operation
        /// </summary>
        void AbortInternal()
        {
            // Runs on the render thread. Clearing _regionRenderThread before calling the stopped
            // handler makes Abort skip its Join, so the thread never waits on itself. Errors from
            // the animator's Abort are swallowed so the stop still goes ahead.
            try { _animator?.Abort(); } catch (Exception) { }
            _regionRenderThread = null;
            PlaybackState = enumPlaybackState.Stop;
            Animator_TitleAnimationStopped(_animator, EventArgs.Empty);
        }
        /// <summary>
        /// Region frames rendering thread function
        /// </summary>
        /// <param name="obj"></param>
        static void RenderThreadStart(object obj)
        {
            PlaybackController thisReference = obj as PlaybackController;
            try
            {
                if (thisReference != null)
                {
                    // All players start before the state becomes Play, and all are stopped once
                    // RenderThread returns by any route. If it throws, the catch clears the thread
                    // reference so a later Start makes a new one, stops the players, reports the
                    // error through the Error animator state and resets the state to Stop.
                    thisReference._players.ForEach(p => p.Start());
                    thisReference.PlaybackState = enumPlaybackState.Play;
                    thisReference.RenderThread();
                    lock (thisReference._players)
                    {
                        thisReference._players.ForEach(p => p.Stop());
                    }
                    thisReference.PlaybackState = enumPlaybackState.Stop;
                }
            }
            catch (Exception e)
            {
                thisReference._regionRenderThread = null;
                thisReference._players.ForEach(p => p.Stop());
                thisReference.AnimatorErrorException = e;
                thisReference.AnimatorState = enumAnimatorState.Error;
                thisReference.PlaybackState = enumPlaybackState.Stop;
            }
        }
        /// <summary>
        /// Rendering thread itself
        /// </summary>
        void RenderThread()
        {
            // Filled by GetReadyBuffer with the frame number of the first buffer of each pair;
            // pause and stop frames are compared against it.
            int nCurrentFrame = 0;
            // Wait until FIFO will be ready
            int nCheckFifo = 0;

            // Polls every 10 ms for SetFifo. The counter exceeds 500 after about 500 waits, so
            // about five seconds pass before the TimeoutException. A stop request during the wait
            // ends the thread quietly.
            while (_regionFifo == null)
            {
                if (_regionRenderThreadStopEvent.WaitOne(10))
                {
                    return;
                }
                if (nCheckFifo++ > 500)
                {
                    throw new TimeoutException("Unable to initialize region fifo");
                }
            }

            // WaitAny reports the lowest signalled index, so the stop event comes last in each
            // array. A ready frame, ready-to-go or full signal wins over a pending stop.
            WaitHandle[] waitHasReadyFrame = { _regionFifo.HasReadyEvent, _regionRenderThreadStopEvent };
            WaitHandle[] waitReadyToGoFrames = { _regionFifo.ReadyToGoEvent, _regionFifo.FullEvent, _regionRenderThreadStopEvent };
            WaitHandle[] waitTakeEventOrStopThread = { _takeEvent, _regionRenderThreadStopEvent };

            int retVal = 0;
            // Wait for "Take" operation, if it's required
            if (_bWaitTake)
            {
                // This runs before any frame is played, so the boards output nothing until Take is
                // called or the thread is stopped.
                TakeState = enumTakeState.WaitForTake;
                do
                {
                    retVal = WaitHandle.WaitAny(waitTakeEventOrStopThread, 500);
                } while (retVal == WaitHandle.WaitTimeout);/*returned when the timer runs out - continue wait for Event*/

                if (retVal == 0 /*_takeEvent*/)
                {
                    TakeState = enumTakeState.Taken;
                }
                else if (retVal == 1 /*_regionRenderThreadStopEvent*/)
                {
                    return;
                }
            }

            // Wait until all boards will be able to accept
            // data from fifo first out
            do
            {
                // Playback starts once the FIFO reports it is ready to go or full, so the boards
                // begin with a backlog of frames.
                retVal = WaitHandle.WaitAny(waitReadyToGoFrames, 500);
            } while (retVal == WaitHandle.WaitTimeout);/*returned when the timer runs out - continue wait for Event*/
            if (retVal == 2 /*_regionRenderThreadStopEvent*/)
            {
                return;
            }

            bool bRegionRenderThreadStopEventSignaled = false;
            TitlePluginRegionAction pendingAction = null;

            while (true)
            {
                // Frames are consumed in pairs, so a single ready buffer counts as none. The first
                // stop signal seen while starved only sets a flag, allowing one more pass to drain
                // frames. The stop event stays set, so the next starved wait returns at once.
                if (_regionFifo.ReadyBufferCount <= 1)
                {
                    int nWaitRetVal = WaitHandle.WaitAny(waitHasReadyFrame, 500);
                    if (nWaitRetVal == 1 /*_regionRenderThreadStopEvent*/ && bRegionRenderThreadStopEventSignaled)
                    {
                        return;
                    }
                    else if (nWaitRetVal == 1)
                    {
                        bRegionRenderThreadStopEventSignaled = true;
                    }
                }

                if (_regionFifo.ReadyBufferCount <= 1)
                {
                    // No more frames to play - check if stop point has been reached already
                    pendingAction = _actionMgr.NextAction;
                    if (pendingAction != null &&
                        pendingAction.ActionType == TitlePluginRegionAction.enumActionType.Stop &&
                        _regionFifo.LastReadyTakenFrame >= pendingAction.Frame)
                    {
                        _players.ForEach(p => p.Stop());
                        AbortInternal();
                        _actionMgr.RemoveAction(pendingAction);
                        return;
                    }
                }

                while (_regionFifo.ReadyBufferCount > 1)
                {
                    // Both buffers of a pair go to each player in one PlayFrame call. The token
                    // lets Abort cancel a player that is blocked in it.
                    byte[] pReadyBuffer1 = _regionFifo.GetReadyBuffer(ref nCurrentFrame);
                    if (pReadyBuffer1 != null)
                    {
                        byte[] pReadyBuffer2 = _regionFifo.GetReadyBuffer();
                        if (pReadyBuffer2 != null)
                        {
                            _players.ForEach(p => p.PlayFrame(_regionFifo.Width, _regionFifo.Height, 4, pReadyBuffer1, pReadyBuffer2, _cts.Token));

                            pendingAction = _actionMgr.NextAction;
                            if (pendingAction != null)
                            {
                                if (pendingAction.ActionType == TitlePluginRegionAction.enumActionType.Pause)
                                {
                                    // A pair covers two frames, so either can match. For example,
                                    // with a pair of frames 10 and 11, a pause at 10 or at 11
                                    // matches; a pause at 12 waits for the next pair, and one at 9,
                                    // queued after it was played, matches too instead of blocking
                                    // the queue.
                                    if (nCurrentFrame + 1 >= pendingAction.Frame)
                                    {
                                        _players.ForEach(p => p.Pause());
                                        OnPaused(pendingAction.Frame);
                                        _actionMgr.RemoveAction(pendingAction);
                                        PlaybackState = enumPlaybackState.Pause;
                                    }
                                }
                            }
                            if (pendingAction != null)
                            {
                                // Reached once the pair's second frame is at or past the stop
                                // frame. For a stop at 11, the pair 10 and 11 gives 10 + 1 >= 11,
                                // so the players stop and the action is removed.
                                if (pendingAction.ActionType == TitlePluginRegionAction.enumActionType.Stop && nCurrentFrame + 1 >= pendingAction.Frame)
                                {   
                                    _regionFifo.AddFreeBuffer(pReadyBuffer2);
                                    _regionFifo.AddFreeBuffer(pReadyBuffer1);
                                    _players.ForEach(p => p.Stop());
                                    AbortInternal();
                                    _actionMgr.RemoveAction(pendingAction);
                                    return;
                                }
                            }
                            // Both buffers are returned to the FIFO's free list after every player
                            // has used them, so they can be filled again.
                            _regionFifo.AddFreeBuffer(pReadyBuffer2);
                        }
                        _regionFifo.AddFreeBuffer(pReadyBuffer1);
                    }
                }
            }
        }

        #endregion

        #region IAnimationController interface implementation
        /// <summary>
        /// Start playback
        /// </summary>
        public void Start()
        {
            // A new token source and a reset stop event are needed because the previous Abort
            // cancelled and set them. The animator gets this controller as its FIFO player before
            // the thread starts, and a thread that is still running is not replaced.
            _cts = new CancellationTokenSource();
            _regionRenderThreadStopEvent.Reset();
            StartPreview();
            _animator?.Start(this);
            if (_regionRenderThread == null)
            {
                _regionRenderThread = new Thread(RenderThreadStart);
                _regionRenderThread.Name = "RegionRenderThread";
                _regionRenderThread.Start(this);
            }
        }
        /// <summary>
        /// Abort playback
        /// </summary>
        public void Abort()
        {
            // The order matters: cancel any PlayFrame in progress, signal the stop event so all
            // waits return, then join. Only after that are the states reset and the preview
            // hidden, so nothing is reset while the thread still runs.
            try { _animator?.Abort(); } catch (Exception) { }

            _cts?.Cancel();
            _regionRenderThreadStopEvent.Set();
            _regionRenderThread?.Join();
            _regionRenderThread = null;
            ResetStates();
            StopPreview();
        }
        /// <summary>
        /// Tells animator to stop
        /// </summary>
        /// <returns></returns>
        public bool Stop()
        {
            // With no animator there is nothing to stop, so it reports true. Otherwise the
            // animator's result is returned, and it later raises its Stopped event, which calls
            // Abort.
            return _animator?.Stop() ?? true;
        }
        #endregion

        #region IBoardPlayer interface implementation
        /// <summary>
        /// Adds existing player to playback proces
        /// </summary>
        /// <param name="player"></param>
        public void AddPlayer(IPlayer player)
        {
            // Players can only change while playback is stopped. The same player instance is added
            // only once.
            CheckConfigurationOperationAllowance();
            if (!_players.Contains(player))
            {
                _players.Add(player);
            }
        }
        /// <summary>
        /// Removes player from playback process
        /// </summary>
        /// <param name="player"></param>
        public void RemovePlayer(IPlayer player)
        {
            CheckConfigurationOperationAllowance();
            _players.Remove(player);
        }
        /// <summary>
        /// Removes all players from playback process
        /// </summary>
        public void RemoveAllPlayers()
        {
            CheckConfigurationOperationAllowance();
            _players.Clear();
        }

        #endregion

        #region IFifoPlayer interface implementation

        /// <summary>
        /// Event fired when timeline position reaches action pause point
        /// </summary>
        public event EventHandler<TitleAnimationPausedEventArgs> Paused;
        /// <summary>
        /// Event fired on timeline unpause
        /// </summary>
        public event EventHandler Unpaused;


        protected void OnPaused(int frameNumber)
        {
            Paused?.Invoke(this, new TitleAnimationPausedEventArgs(true, frameNumber));
        }
        /// <summary>
        /// Timeline unpause event notifier
        /// </summary>
        protected void OnUnpaused()
        {
            Unpaused?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Stops timeline playback at specified frame
        /// </summary>
        /// <param name="frameNumber"></param>
        public void PauseAtFrame(int frameNumber)
        {
            // Only queues the action; the render thread checks it after each played pair and
            // removes it once it has been applied.
            var action = new TitlePluginRegionAction(TitlePluginRegionAction.enumActionType.Pause, frameNumber);
            _actionMgr.AddAction(action);
        }
        /// <summary>
        /// Restarts timeline playback after pause
        /// </summary>
        /// <param name="frameNumber"></param>
        public void UnpausedAtFrame(int frameNumber)
        {
            // All players resume and the state goes back to Play; the frame argument is not used
            // in this method.
            _players.ForEach(p => p.Unpause());
            OnUnpaused();
            PlaybackState = enumPlaybackState.Play;
        }
        /// <summary>
        /// Stops timeline playback at specified frame
        /// </summary>
        /// <param name="frameNumber"></param>
        public void StopAtFrame(int frameNumber)
        {
            // Applied in the render thread either when a played pair reaches the frame, or when
            // the queue runs dry after that frame has been handed out.
            var action = new TitlePluginRegionAction(TitlePluginRegionAction.enumActionType.Stop, frameNumber);
            _actionMgr.AddAction(action);
        }
        /// <summary>
        /// Sets video frames FIFO queue reference
        /// </summary>
        /// <param name="fifo">FIFO queue with video frames</param>
        public void SetFifo(Fifo fifo)
        {
            // RenderThread polls for this reference, so it must be set within about five seconds
            // of Start.
            _regionFifo = fifo;
        }

        #endregion
    }
}
