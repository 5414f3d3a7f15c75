/*
 * Drives one animator title plugin from a single toggle button: a click starts playback when it is
 * stopped and otherwise stops or aborts it, and shortcuts and GPI events take the same path.
 * Playback goes through a PlaybackController that is built lazily from a builder, and whose state
 * events set the button colors, the balloon text and the Take and Abort permissions.
 * GotoWorkingMode must run before the button can act, since it sets InWorkingMode and initializes
 * the animator and controller; GotoEditMode undoes this in reverse order. Colors come from the
 * options model as frozen brushes, rebuilt when the options are set or UpdateConfiguration is
 * called.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Catel;
using Catel.Data;
using Catel.MVVM;
using Catel.Services;
using Catel.IoC;
using Catel.Windows;

using BraleLin.GPIEvents.Interfaces;
using BraleLin.Models;
using BraleLin.ShortCuts.Interfaces;


namespace BraleLin.ViewModels
{
  class AnimatorViewModel : ViewModelBase, IShortCutSource, IGPIEventSource
  {
    private readonly IMessageService _msgService;
    private readonly AnimatorInitializer _animatorInitializer;

    /// <summary>
    /// Registered with a change callback, so every assignment of a new plugin model refreshes
    /// PluginView from that plugin's GUI control.
    /// </summary>
    public static readonly PropertyData PluginModelProperty = RegisterProperty("PluginModel", typeof(TitlePluginModel), null, (sender, e) => ((AnimatorViewModel)sender).OnPluginModelChanged(),
      true, true, true);

    /// <summary>
    /// With SupportIEditableObject off, Catel does not wrap edits of the mapped properties below in
    /// begin, cancel or end edit calls on the model.
    /// </summary>
    [Model(SupportIEditableObject = false)]
    public TitlePluginModel PluginModel 
    { 
      get { return GetValue<TitlePluginModel>(PluginModelProperty); }
      private set { SetValue(PluginModelProperty, value); }
    }

    private void OnPluginModelChanged()
    {
      // Stays null when the plugin is absent or offers no GUI, which clears any view left over
      // from a previous plugin.
      UserControl view = null;

      (PluginModel?.TitlePlugin as TitlePluginsInterfaces.ITitlePluginWithGUI)?.GetGUIControl(out view);
      PluginView = view;
    }

    private PlaybackControllerBuilder _playbackControllerBuilder;
    private PlaybackController _playbackController;

    /// <summary>
    /// Created from the builder on first read, so readers of this property never get null;
    /// assigning moves the four event subscriptions from the old controller to the new one, so a
    /// discarded controller no longer updates this view model.
    /// </summary>
    private PlaybackController PlaybackController
    {
      get
      {
        if (_playbackController == null)
          PlaybackController = _playbackControllerBuilder.CreatePlaybackController();
        return _playbackController;
      }
      set
      {
        if (_playbackController != value)
        {
          if (_playbackController != null)
          {
            _playbackController.AnimatorStateChanged -= _playbackController_AnimatorStateChanged;
            _playbackController.TakeStateChanged -= _playbackController_TakeStateChanged;
            _playbackController.PlaybackStateChanged -= _playbackController_PlaybackStateChanged;
            _playbackController.FIFOStopChanged -= _playbackController_FIFOStopChanged;
          }
          _playbackController = value;
          if (_playbackController != null)
          {
            _playbackController.AnimatorStateChanged += _playbackController_AnimatorStateChanged;
            _playbackController.TakeStateChanged += _playbackController_TakeStateChanged;
            _playbackController.PlaybackStateChanged += _playbackController_PlaybackStateChanged;
            _playbackController.FIFOStopChanged += _playbackController_FIFOStopChanged;
          }
        }
      }
    }

    private OptionsModel _optionsModel;
    /// <summary>
    /// Frozen brushes for the running, run and stopping animator states, each paired with a text
    /// color; they stay null until a non-null options model arrives.
    /// </summary>
    private SolidColorBrush _runningStateBrush;
    private SolidColorBrush _runningStateForeBrush;
    private SolidColorBrush _runStateBrush;
    private SolidColorBrush _runStateForeBrush;
    private SolidColorBrush _stoppingStateBrush;
    private SolidColorBrush _stoppingStateForeBrush;

    public OptionsModel OptionsModel
    {
      get { return _optionsModel; }
      // A null value is ignored and the previous options and brushes are kept; any other value
      // rebuilds the state brushes at once.
      private set
      {
        if (value != null)
        {
          _optionsModel = value;
          CreateBrushesForStates();
        }
      }
    }

    /// <summary>
    /// Defaults to the system control colors, which a Stopped animator state and a stopped playback
    /// restore.
    /// </summary>
    public static readonly PropertyData ButtonBackgroundProperty = RegisterProperty("ButtonBackground", typeof(SolidColorBrush), SystemColors.ControlBrush,
      null);
    public SolidColorBrush ButtonBackground
    {
      get { return GetValue<SolidColorBrush>(ButtonBackgroundProperty); }
      private set { SetValue(ButtonBackgroundProperty, value); }
    }

    public static readonly PropertyData ButtonForegroundProperty = RegisterProperty("ButtonForeground", typeof(SolidColorBrush), SystemColors.ControlTextBrush,
      null);
    public SolidColorBrush ButtonForeground
    {
      get { return GetValue<SolidColorBrush>(ButtonForegroundProperty); }
      private set { SetValue(ButtonForegroundProperty, value); }
    }

    /// <summary>
    /// Balloon text and its visibility flag carry the FIFO stop countdown shown on the button; both
    /// are cleared when playback stops.
    /// </summary>
    public static readonly PropertyData ButtonBalloonTextProperty = RegisterProperty("ButtonBalloonText", typeof(string), string.Empty,
      null);
    public string ButtonBalloonText
    {
      get { return GetValue<string>(ButtonBalloonTextProperty); }
      private set { SetValue(ButtonBalloonTextProperty, value); }
    }

    public static readonly PropertyData ButtonBalloonUsageProperty = RegisterProperty("ButtonBalloonUsage", typeof(bool), false,
      null);
    public bool ButtonBalloonUsage
    {
      get { return GetValue<bool>(ButtonBalloonUsageProperty); }
      private set { SetValue(ButtonBalloonUsageProperty, value); }
    }

    /// <summary>
    /// Properties marked ViewModelToModel are kept in sync by Catel with the same-named properties
    /// of PluginModel.
    /// </summary>
    public static readonly PropertyData NameProperty = RegisterProperty("Name", typeof(string), null);
    [ViewModelToModel("PluginModel")]
    public string Name
    {
      get { return GetValue<string>(NameProperty); }
      set { SetValue(NameProperty, value); }
    }

    public static readonly PropertyData ShortCutProperty = RegisterProperty("ShortCut", typeof(TitlePluginsInterfaces.ShortCutKey), null);
    [ViewModelToModel("PluginModel")]
    public TitlePluginsInterfaces.ShortCutKey ShortCut
    {
      get { return GetValue<TitlePluginsInterfaces.ShortCutKey>(ShortCutProperty); }
      set { SetValue(ShortCutProperty, value); }
    }

    public static readonly PropertyData GPIEventProperty = RegisterProperty("GPIEventName", typeof(string));
    [ViewModelToModel("PluginModel")]
    public string GPIEventName
    {
      get { return GetValue<string>(GPIEventProperty); }
      set { SetValue(GPIEventProperty, value); }
    }

    /// <summary>
    /// Name4View and IsTitlePluginWithGUI can only be set inside this class, so in practice they
    /// take the values Catel copies from the model.
    /// </summary>
    public static readonly PropertyData Name4ViewProperty = RegisterProperty("Name4View", typeof(string), null);
    [ViewModelToModel("PluginModel")]
    public string Name4View
    {
      get { return GetValue<string>(Name4ViewProperty); }
      private set { SetValue(Name4ViewProperty, value); }
    }

    public static readonly PropertyData IsTitlePluginWithGUIProperty = RegisterProperty("IsTitlePluginWithGUI", typeof(bool), null);
    [ViewModelToModel("PluginModel")]
    public bool IsTitlePluginWithGUI
    {
      get { return GetValue<bool>(IsTitlePluginWithGUIProperty); }
      private set { SetValue(IsTitlePluginWithGUIProperty, value); }
    }

    /// <summary>
    /// Set by GotoWorkingMode and cleared by GotoEditMode; the button command cannot execute while
    /// it is false.
    /// </summary>
    public static readonly PropertyData InWorkingModeProperty = RegisterProperty("InWorkingMode", typeof(bool));
    public bool InWorkingMode
    {
      get { return GetValue<bool>(InWorkingModeProperty); }
      private set { SetValue(InWorkingModeProperty, value); }
    }

    /// <summary>
    /// True whenever the controller reports any playback state other than Stop; Abort, both Stop
    /// overloads and both CanStop overloads check it.
    /// </summary>
    public static readonly PropertyData AbortAllowedProperty = RegisterProperty("AbortAllowed", typeof(bool));
    public bool AbortAllowed
    {
      get { return GetValue<bool>(AbortAllowedProperty); }
      set { SetValue(AbortAllowedProperty, value); }
    }

    /// <summary>
    /// True only while the controller's take state is WaitForTake, as set by the take state
    /// handler.
    /// </summary>
    public static readonly PropertyData TakeAllowedProperty = RegisterProperty("TakeAllowed", typeof(bool));
    public bool TakeAllowed
    {
      get { return GetValue<bool>(TakeAllowedProperty); }
      set { SetValue(TakeAllowedProperty, value); }
    }

    public static readonly PropertyData PluginViewProperty = RegisterProperty("PluginView", typeof(UserControl));
    public UserControl PluginView
    {
      get { return GetValue<UserControl>(PluginViewProperty); }
      set { SetValue(PluginViewProperty, value); }
    }

    /// <summary>
    /// Null when the plugin does not implement IAnimator, in which case working mode skips animator
    /// and controller initialization.
    /// </summary>
    private TitlePluginsInterfaces.Interfaces.IAnimator Animator
    {
      get { return PluginModel.TitlePlugin as TitlePluginsInterfaces.Interfaces.IAnimator; }
    }

    public Command ButtonClickCommand { get; private set; }

    /// <summary>
    /// Requires working mode and a loaded plugin; ProcessShortCut and ProcessGPIEvent apply the
    /// same check, while the Stop overloads call the execute method without it.
    /// </summary>
    private bool OnButtonClickCommandCanExecute()
    {
      return InWorkingMode && PluginModel.TitlePlugin != null;
    }

    /// <summary>
    /// Toggles playback: from Stop it asks the plugin for its runtime configuration and starts;
    /// otherwise it stops cleanly when the take is done or unsupported, and aborts in any other
    /// take state, for example while still waiting for a take.
    /// </summary>
    private async void OnButtonClickCommandExecute()
    {
      try
      {
        if (PlaybackController.PlaybackState == PlaybackController.enumPlaybackState.Stop)
        {
          // Starts as true so playback still begins when there is no plugin to show the dialog;
          // the dialog may set it to false to cancel the start.
          bool startAnimator = true;
          PluginModel.TitlePlugin?.ShowRunTimeConfigDialog(ApplicationExtensions.GetActiveWindow(Application.Current), true, out startAnimator);
          if (startAnimator)
          {
            // Listeners of OnButtonClick are notified before Start is called.
            RaiseButtonClick();

            PlaybackController.Start();
          }
        }
        else
        {
          if (PlaybackController.TakeState == PlaybackController.enumTakeState.Taken || PlaybackController.TakeState == PlaybackController.enumTakeState.NotSupported)
          {
            PlaybackController.Stop();
          }
          else
            PlaybackController.Abort();
        }
      }
      catch (Exception e)
      {
        // Any exception from the dialog or the controller ends in an error message followed by an
        // abort of the controller.
        await _msgService.ShowAsync(string.Format("Unable to start {0} plug-in. {1}", PluginModel?.Name, e.Message),
                                    this.Title, MessageButton.OK, MessageImage.Error);
        PlaybackController.Abort();
      }
    }

    /// <summary>
    /// The context tuple carries the plugin model and the preview control; a null tuple yields a
    /// null plugin model, which the argument check rejects, and a plugin model that is not an
    /// animator throws InvalidOperationException.
    /// </summary>
    public AnimatorViewModel(Tuple<TitlePluginModel, PreviewControl> initializationContext,
                             OptionsModel optionsModel, AnimatorInitializer animatorInitializer,
                             PlaybackControllerBuilder playbackControllerBuilder,
                             IMessageService msgService)
    {
      var pluginModel = initializationContext?.Item1;
      var previewControl = initializationContext?.Item2;

      Argument.IsNotNull(nameof(pluginModel), pluginModel);
      Argument.IsNotNull(nameof(playbackControllerBuilder), playbackControllerBuilder);
      Argument.IsNotNull(nameof(optionsModel), optionsModel);
      Argument.IsNotNull(nameof(animatorInitializer), animatorInitializer);
      Argument.IsNotNull(nameof(msgService), msgService);

      if (!pluginModel.IsAnimator)
        throw new InvalidOperationException($"{pluginModel.TitlePlugin?.Name??string.Empty} is not an animator.");

      _msgService = msgService;
      _animatorInitializer = animatorInitializer;
      OptionsModel = optionsModel;
      _playbackControllerBuilder = playbackControllerBuilder;
      PluginModel = pluginModel;
      _previewControl = previewControl;
      // The can-execute check reads InWorkingMode and the plugin, so the command cannot execute
      // until GotoWorkingMode has run.
      ButtonClickCommand = new Command(OnButtonClickCommandExecute, OnButtonClickCommandCanExecute);
    }

    /// <summary>
    /// Ignored unless the controller is waiting for a take.
    /// </summary>
    public void Take()
    {
      if (TakeAllowed)
      {
        PlaybackController.Take();
      }
    }

    public void Abort()
    {
      if (AbortAllowed)
      {
        PlaybackController.Abort();
      }
    }

    /// <summary>
    /// Because AbortAllowed means playback is not stopped, this runs the button's second branch: a
    /// clean stop once taken or when take is unsupported, an abort otherwise.
    /// </summary>
    public void Stop()
    {
      if (AbortAllowed)
      {
        OnButtonClickCommandExecute();
      }
    }

    /// <summary>
    /// Same as Stop, but only for an animator whose plugin belongs to the given group.
    /// </summary>
    public void Stop(PluginGroup pluginGroup)
    {
      if (AbortAllowed && PluginModel.Group == pluginGroup)
      {
        OnButtonClickCommandExecute();
      }
    }

    public bool CanStop()
    {
      return (AbortAllowed);
    }

    public bool CanStop(PluginGroup pluginGroup)
    {
      return (AbortAllowed && PluginModel.Group == pluginGroup);
    }

    /// <summary>
    /// Rebuilds the brushes from the current options and drops the controller, unsubscribing its
    /// events; the next read of PlaybackController builds a new one from the builder.
    /// </summary>
    public void UpdateConfiguration()
    {
      CreateBrushesForStates();
      PlaybackController = null;
    }
    private PreviewControl _previewControl;

    /// <summary>
    /// When already in working mode only the flag is set; otherwise the animator is initialized
    /// with the plugin's processor usage before the controller is initialized with it and the
    /// preview control, and timer-using plugins receive the timer object. The flag is set even when
    /// the plugin is not an animator.
    /// </summary>
    public void GotoWorkingMode(object timerObj)
    {
      if (!InWorkingMode)
      {
        if (Animator != null)
        {
          _animatorInitializer.InitializeAnimator(Animator, PluginModel.ProcessorsUse);

          PlaybackController.Initialize(Animator, _previewControl);
        }
        (Animator as TitlePluginsInterfaces.Interfaces.ITimerUser)?.SetTimerObject(timerObj);
      }
      InWorkingMode = true;
    }

    /// <summary>
    /// Reverses GotoWorkingMode: the controller is deinitialized before the animator, and the timer
    /// object is cleared from timer-using plugins.
    /// </summary>
    public void GotoEditMode()
    {
      if (InWorkingMode)
      {
        if (Animator != null)
        {
          PlaybackController.Deinitialize();
          _animatorInitializer.DeinitializeAnimator(Animator);
        }
        (Animator as TitlePluginsInterfaces.Interfaces.ITimerUser)?.SetTimerObject(null);
      }
      InWorkingMode = false;
    }

    /// <summary>
    /// Freezing makes each brush read-only, so it can be shared by bindings and used from threads
    /// other than the one that created it.
    /// </summary>
    private void CreateBrushesForStates()
    {
      if (_optionsModel != null)
      {
        _runningStateBrush = new SolidColorBrush(this._optionsModel.RunningStateColor);
        _runningStateForeBrush = new SolidColorBrush(this._optionsModel.RunningStateForeColor);
        _runStateBrush = new SolidColorBrush(this._optionsModel.RunStateColor);
        _runStateForeBrush = new SolidColorBrush(this._optionsModel.RunStateForeColor);
        _stoppingStateBrush = new SolidColorBrush(this._optionsModel.StoppingStateColor);
        _stoppingStateForeBrush = new SolidColorBrush(this._optionsModel.StoppingStateForeColor);
        _runningStateBrush.Freeze();
        _runningStateForeBrush.Freeze();
        _runStateBrush.Freeze();
        _runStateForeBrush.Freeze();
        _stoppingStateBrush.Freeze();
        _stoppingStateForeBrush.Freeze();
      }
    }

    /// <summary>
    /// Raised with this view model as the argument just before playback starts.
    /// </summary>
    public event Action<object> OnButtonClick;

    private void RaiseButtonClick()
    {
      OnButtonClick?.Invoke(this);
    }

    /// <summary>
    /// Aborts only when playback is running and the take has not happened yet; a taken or stopped
    /// animator is left alone.
    /// </summary>
    public void UnclickButton()
    {
      if (PlaybackController.PlaybackState != PlaybackController.enumPlaybackState.Stop && PlaybackController.TakeState != PlaybackController.enumTakeState.Taken)
        Abort();
    }

    /// <summary>
    /// Maps the animator state to the button colors: Stopped restores the system colors, Error
    /// aborts playback, and any state not listed leaves the colors as they are.
    /// </summary>
    private void _playbackController_AnimatorStateChanged(object sender, EventArgs e)
    {
      var playbackController = sender as PlaybackController;
      if (playbackController != null)
        switch (playbackController.AnimatorState)
        {
          case PlaybackController.enumAnimatorState.Stopped:
            ButtonBackground = SystemColors.ControlBrush;
            ButtonForeground = SystemColors.ControlTextBrush;
            break;
          case PlaybackController.enumAnimatorState.Stopping:
            ButtonBackground = _stoppingStateBrush;
            ButtonForeground = _stoppingStateForeBrush;
            break;
          case PlaybackController.enumAnimatorState.Running:
            ButtonBackground = _runningStateBrush;
            ButtonForeground = _runningStateForeBrush;
            break;
          case PlaybackController.enumAnimatorState.Run:
            ButtonBackground = _runStateBrush;
            ButtonForeground = _runStateForeBrush;
            break;
          case PlaybackController.enumAnimatorState.Error:
            Abort();
            break;
        }
    }

    private void _playbackController_TakeStateChanged(object sender, EventArgs e)
    {
      var playbackController = sender as PlaybackController;
      if (playbackController != null)
      {
        TakeAllowed = playbackController.TakeState == PlaybackController.enumTakeState.WaitForTake;
      }
    }

    /// <summary>
    /// When playback reaches Stop, colors and balloon are reset whatever the last animator state
    /// was, and AbortAllowed becomes false, which also blocks Stop, CanStop and the abort in
    /// UnclickButton.
    /// </summary>
    private void _playbackController_PlaybackStateChanged(object sender, EventArgs e)
    {
      var playbackController = sender as PlaybackController;
      if (playbackController != null)
      {
        AbortAllowed = playbackController.PlaybackState != PlaybackController.enumPlaybackState.Stop;
        if (playbackController.PlaybackState == PlaybackController.enumPlaybackState.Stop)
        {
          ButtonBackground = SystemColors.ControlBrush;
          ButtonForeground = SystemColors.ControlTextBrush;
          ButtonBalloonText = "";
          ButtonBalloonUsage = false;
        }
      }
    }

    /// <summary>
    /// Shows the FIFO stop countdown: a reset, or event args of another type, clears the balloon;
    /// zero remaining frames shows "+"; otherwise the count plus one is shown with a minus sign, so
    /// RestFrames 4 shows "-5".
    /// </summary>
    private void _playbackController_FIFOStopChanged(object sender, EventArgs e)
    {
      var playbackController = sender as PlaybackController;
      if (playbackController != null)
      {
        var args = e as TitlePluginsInterfaces.Events.TitleAnimationFIFOStopEventArgs;

        if (args == null || args.Reset)
        {
          ButtonBalloonText = "";
          ButtonBalloonUsage = false;
        }
        else if (args.RestFrames == 0)
        {
          ButtonBalloonText = "+";
          ButtonBalloonUsage = true;
        }
        else
        {
          ButtonBalloonText = string.Format("-{0}", args.RestFrames + 1);
          ButtonBalloonUsage = true;
        }
      }
    }

    /// <summary>
    /// Shortcut and GPI triggers act exactly like a button click, including the can-execute check.
    /// </summary>
    public void ProcessShortCut()
    {
      if (OnButtonClickCommandCanExecute())
        OnButtonClickCommandExecute();
    }

    public void ProcessGPIEvent()
    {
      if (OnButtonClickCommandCanExecute())
        OnButtonClickCommandExecute();
    }
  }
}
