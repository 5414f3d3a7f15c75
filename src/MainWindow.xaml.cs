/*
 * Shows a grid of title buttons and canvases loaded from an XML project file, and plays title
 * plug-ins through one TitlePluginRegion per button. Start checks device security, connects a
 * title target, and attaches each enabled button's plug-in as the animator of its region. It then
 * subscribes to the animator's events, enables the buttons and launches a thread that polls GPI
 * inputs; Stop undoes these steps in reverse. Mouse clicks, keyboard shortcuts and GPI input
 * changes all end in ButtonClick, which toggles a region between started and stopped and keeps at
 * most one preview waiting for Take. Animator events may arrive on other threads, so they are
 * marshalled to the dispatcher before buttons are recoloured or _startedTitlePluginRegions, which
 * is locked, is changed.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml;
using TitlePluginsInterfaces;
using TitlePluginsInterfaces.Events;
using TitlePluginsInterfaces.Interfaces;
using BraleLin.Properties;
using SLTitleHelperLib;
using SLGPISERVERDLib;
using SLGetVHLInfoNS;

namespace BraleLin
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window, IDisposable
	{
		#region private fields

		// xml config file fields

		private static string s_xmlFieldRowCount = "RowCount";
		/// <summary>
		/// Element and attribute names shared by Save and Load; a project only reloads if both
		/// sides use the same names, and only the root name is compared case-insensitively.
		/// </summary>
		private static string s_xmlFieldColumnCount = "ColumnCount";
		private static string s_xmlFieldButtonInfo = "ButtonInfo";
		private static string s_xmlFieldOptions = "Options";
		private static string s_xmlFieldRootElement = "SLSportTitles";
		private static string s_xmlFieldSpecGPIButton = "SpecGPIButton";
		private static string s_xmlFieldKey = "Key";
		private static string s_xmlFieldModifier = "Modifier";
		private static string s_xmlCanvasInfo = "CanvasInfo";
		private static string s_xmlFieldPreviewColumn = "PreviewColumn";
		private static string s_xmlFieldPreviewColumnSpan = "PreviewColumnSpan";
		private static string s_xmlFieldPreviewRow = "PreviewRow";
		private static string s_xmlFieldPreviewRowSpan = "PreviewRowSpan";
		private static string s_xmlFieldShowPreview = "ShowPreview";

		/// <summary>
		/// Grid size that Reset restores and that the fields below start with.
		/// </summary>
		private const int s_defaultColumnCount = 1;
		private const int s_defaultRowCount = 3;

		/// <summary>
		/// Plug-in and exception type of the last error shown, so that a burst of identical errors
		/// produces one message box; ButtonClick clears both so the next run can report again.
		/// </summary>
		private ITitlePluginExt _lastErrorPlugin = null;
		private Type _lastExceptionType = null;

		/// <summary>
		/// Stays null if the COM object could not be created in the constructor; Start then runs
		/// without a GPI polling thread.
		/// </summary>
		private SLGPIMgr _gpiMgr = null;
		private SLTitleTarget _titleTarget = null;

		private SLGetVHLInfo _getVhlInfo = null;

		/// <summary>
		/// Source of the region players; initialized in PreStartInit and deinitialized in
		/// PreStopDeinit.
		/// </summary>
		private PlayersFactory _playersFactory = new PlayersFactory();

		private Options _options = new Options();

		/// <summary>
		/// Background poller created by Start and joined or aborted by Stop; null while not
		/// running.
		/// </summary>
		private Thread _gpiThread = null;

		/// <summary>
		/// Regions currently started, in start order; the list also serves as the lock object for
		/// every change to start/stop state across UI, GPI and animator callbacks.
		/// </summary>
		private List<TitlePluginRegion> _startedTitlePluginRegions = new List<TitlePluginRegion>();

		/// <summary>
		/// This list and _specButtons are handed to the keyboard handler by reference, so they are
		/// always cleared and refilled in place rather than replaced.
		/// </summary>
		private List<CanvasInfo> _canvases = new List<CanvasInfo>();

		private List<SpecialButtonDesc> _specButtons = new List<SpecialButtonDesc>();

		/// <summary>
		/// Button ID to ButtonInfo, kept in step with _buttons; Dictionary.Add throws if two loaded
		/// buttons share an ID.
		/// </summary>
		private readonly Dictionary<int, ButtonInfo> _buttonsIDs = new Dictionary<int, ButtonInfo>();

		/// <summary>
		/// Each ButtonInfo paired with its own region; readonly because the keyboard handler holds
		/// this same instance.
		/// </summary>
		private readonly Dictionary<ButtonInfo, TitlePluginRegion> _buttons = new Dictionary<ButtonInfo, TitlePluginRegion>();
		private int _gridColumnCount = s_defaultColumnCount;
		private int _gridRowCount = s_defaultRowCount;

		private readonly TitlePluginManager _titlePluginMgr = new TitlePluginManager(null);

		/// <summary>
		/// Idle colours restored whenever a title stops, aborts or the run ends.
		/// </summary>
		private Brush _btnPrevBrush = SystemColors.ControlBrush;
		private Brush _btnPrevForeBrush = SystemColors.ControlTextBrush;

		// state group

		private string _configFileName = string.Empty;

		/// <summary>
		/// Starts unsignalled; Start resets it before launching the poller and Stop sets it to end
		/// the poll loop.
		/// </summary>
		private ManualResetEvent _gpiThreadStopEvent = new ManualResetEvent(false);

		// uses in preview mode
		private readonly PreviewControl _previewCtrl = new PreviewControl();

		/// <summary>
		/// Created in the constructor with references to the button, special-button and canvas
		/// collections.
		/// </summary>
		private KeyboardHandler _keyboardHandler = null;
		/// <summary>
		/// Whether the preview control is placed in the grid and whether preview-capable plug-ins
		/// wait for Take.
		/// </summary>
		private bool _bShowPreview = false;
		/// <summary>
		/// The single region whose preview is shown and waiting for Take, or null.
		/// </summary>
		private TitlePluginRegion _lastPreviewTitleRegion = null;

		// used as source for animators
		private readonly FifoPool _fifoPool = new FifoPool();

		#endregion

		#region DependencyPropertys

		/// <summary>
		/// Dependency property indicating whether the program is rendering or not
		/// </summary>
		public static readonly DependencyProperty IsRunProperty =
			DependencyProperty.Register("IsRun", typeof(Boolean), typeof(MainWindow), new PropertyMetadata(false));

		/// <summary>
		/// Dependency property indicating whether the project is saved or not
		/// </summary>
		public static readonly DependencyProperty IsUnsaveProperty =
			DependencyProperty.Register("IsUnsave", typeof(Boolean), typeof(MainWindow), new PropertyMetadata(false));

		/// <summary>
		/// is rendering
		/// </summary>
		public bool IsRun
		{
			get { return (bool)GetValue(IsRunProperty); }
			set
			{
				SetValue(IsRunProperty, value);
			}
		}

		/// <summary>
		/// is project unsaved
		/// </summary>
		public bool IsUnsave
		{
			get { return (bool)GetValue(IsUnsaveProperty); }
			set
			{
				// Besides storing the flag, marks the window title: setting it turns "show.cfg"
				// into "show.cfg*", clearing it removes that trailing character again.
				SetValue(IsUnsaveProperty, value);
				if (value)
				{
					if (Title.Contains("*") == false)
					{
						Title = string.Format("{0}*", Title);
					}
				}
				else
				{
					if (Title.Contains("*"))
					{
						Title = Title.Remove(Title.Length - 1);
					}
				}
			}
		}

		/// <summary>
		/// Dependency property indicating whether it is necessary to use shortcuts while the app is rendering 
		/// </summary>
		public static readonly DependencyProperty UseShortCutsInRunTimeProperty =
			DependencyProperty.Register("UseShortCutsInRunTime", typeof(Boolean), typeof(MainWindow), 
				new PropertyMetadata(false, OnUseShortCutsInRunTimeChanged));

		/// <summary>
		/// is shortcuts have to be working when program is rendering
		/// </summary>
		public bool UseShortCutsInRunTime
		{
			get { return (bool)GetValue(UseShortCutsInRunTimeProperty); }
			set
			{
				SetValue(UseShortCutsInRunTimeProperty, value);
			}
		}

		/// <summary>
		/// Callback for the UseShortCutsInRunTime property
		/// </summary>
		/// <param name="d">the dependency object</param>
		/// <param name="e">event arguments</param>
		private static void OnUseShortCutsInRunTimeChanged(DependencyObject d,
			DependencyPropertyChangedEventArgs e)
		{
			// The static callback reaches the instance through Application.Current.MainWindow;
			// PreStartInit sets the property to true and PreStopDeinit to false, so shortcuts
			// follow the run state.
			MainWindow w = Application.Current.MainWindow as MainWindow;
			if (w != null)
			{
				if (e.NewValue as bool? == true)
				{
					w.RegisterShortCuts();
				}
				else
				{
					w.UnregisterShortCuts();
				}
			}
		}

		#endregion

		#region ctor

		/// <summary>
		/// Ctor
		/// </summary>
		public MainWindow()
		{
			InitializeComponent();

			// The handler receives the live collections, so later loads and layout edits are
			// visible to it without re-assignment.
			_keyboardHandler = new KeyboardHandler(this);
			_keyboardHandler.ButtonsDict = _buttons;
			_keyboardHandler.SpecButtonsLst = _specButtons;
			_keyboardHandler.Canvases = _canvases;
			// Must run before any Load, because ButtonInfo.load and CanvasInfo.load resolve their
			// plug-ins through this manager.
			_titlePluginMgr.CreatePluginsList();
			try
			{
				// Creates the GPI manager COM object from its class ID and rescans ports; any
				// failure only shows a message and leaves _gpiMgr null.
				Type typeGPI = Type.GetTypeFromCLSID(new Guid("01C24032-4ABD-4750-9507-C248814E6759"));
				_gpiMgr = (SLGPIMgr)Activator.CreateInstance(typeGPI);
				_gpiMgr.Rescan(1);
			}
			catch (Exception ex)
			{
			    MessageBox.Show(string.Format(StringResources.Error_NoGPI, ex.Message), Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}

			// The three special actions; Name is what GPIThread and OnKeyDownInternal match,
			// case-insensitively, to pick an action, and XmlFieldName is the element name used for
			// them in the project file.
			SpecialButtonDesc desc = new SpecialButtonDesc();
			desc.Name = "Abort all";
			desc.XmlFieldName = "Abort_all";
			_specButtons.Add(desc);

			desc = new SpecialButtonDesc();
			desc.Name = "Stop all";
			desc.XmlFieldName = "Stop_all";
			_specButtons.Add(desc);

			desc = new SpecialButtonDesc();
			desc.Name = "Take";
			desc.XmlFieldName = "Take";
			_specButtons.Add(desc);
		}

        private void SetConfigFileName(string fileName)
        {
            // Besides storing the path, resets the window title to the bare file name and tells
            // the plug-in manager which folder relative plug-in files belong to.
            _configFileName = fileName;
            Title = Path.GetFileName(_configFileName);
            _titlePluginMgr.SetProjectPath(Path.GetDirectoryName(_configFileName));
        }

		#endregion

		#region GPIThread methods

		/// <summary>
		/// Thread proc
		/// </summary>
		/// <param name="obj"></param>
		private static void GPIThreadStart(object obj)
		{
			// Static entry point for the poller thread; exceptions from the loop end the thread
			// and are reported through the dispatcher, because a message box must be shown from
			// the UI thread.
			MainWindow window = obj as MainWindow;
			try
			{
				if (window != null)
				{
					window.GPIThread();
				}
			}
			catch (Exception ex)
			{
				window.Dispatcher.BeginInvoke(new Action(() => MessageBox.Show(ex.Message, window.Title, MessageBoxButton.OK, MessageBoxImage.Error)));
			}
		}

		// Generates list of IOPort (GPI/O) objects from names of buttons
		private void FillGPIList(out List<InputGPIDesc> gpiList)
		{
			// extract gpi names
			List<string> gpiNames = new List<string>();
			// Collects input names from grid buttons first, then from special buttons; a name used
			// by both appears twice and gets two descriptors.
			foreach (KeyValuePair<ButtonInfo, TitlePluginRegion> kvp in _buttons)
			{
				var bI = kvp.Key;
				if (string.IsNullOrEmpty(bI.GpiButtonName) == false)
				{
					gpiNames.Add(bI.GpiButtonName);
				}
			}

			foreach (var desc in _specButtons)
			{
				if (string.IsNullOrEmpty(desc.GPIButton) == false)
				{
					gpiNames.Add(desc.GPIButton);
				}
			}

			// create GPI/O ports
			gpiList = new List<InputGPIDesc>();
			foreach (string gpiName in gpiNames)
			{
				try
				{
					// Skips empty names and the SpecialButtonDesc.EmptyString placeholder, which
					// stands for "no input assigned".
					if (!string.IsNullOrEmpty(gpiName) && string.Compare(gpiName, SpecialButtonDesc.EmptyString) != 0)
					{
						ISLInputGPI inputGPI = null;
						Object objGPI = null;
						_gpiMgr.CreateGPIByName(gpiName, out objGPI);
						if (objGPI != null)
						{
							inputGPI = objGPI as ISLInputGPI;
							if (inputGPI != null)
							{
								InputGPIDesc gpiDesc = new InputGPIDesc();
								gpiDesc.InputGPI = inputGPI;
								gpiDesc.GpiName = gpiName;
								// getting state
								inputGPI.GetStats(out gpiDesc.CountUp, out gpiDesc.CountDown, out gpiDesc.StateUp);
								gpiList.Add(gpiDesc);
							}
						}
					}
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Thread workload
		/// </summary>
		private void GPIThread()
		{
			// generating GPI/O list
			List<InputGPIDesc> gpiList;
			// The port list is built once per thread; inputs assigned while running are picked up
			// only after Stop and Start.
			FillGPIList(out gpiList);

			// Polls every 100 ms until Stop signals the event; WaitOne returns true at that point
			// and the loop ends.
			while (_gpiThreadStopEvent.WaitOne(100) == false)
			{
				foreach (InputGPIDesc gpiDesc in gpiList)
				{
					int newCountUp, newCountDown, newState;
					gpiDesc.InputGPI.GetStats(out newCountUp, out newCountDown, out newState);

					// A change in either counter counts as an input event, even if the state bit
					// has already returned to its old value; for example CountUp going from 4 to 5
					// fires once.
					if (gpiDesc.CountUp != newCountUp || gpiDesc.CountDown != newCountDown)
					{
						gpiDesc.CountUp = newCountUp;
						gpiDesc.CountDown = newCountDown;
						gpiDesc.StateUp = newState;

						// Only the first button whose input name matches, case-insensitively, is
						// triggered for each event.
						foreach (KeyValuePair<ButtonInfo, TitlePluginRegion> kvp in _buttons)
						{
							ButtonInfo bI = kvp.Key;
							if (string.Compare(bI.GpiButtonName, gpiDesc.GpiName, true) == 0)
							{
								OnButtonClick(bI);
								break;
							}
						}

						// A special button's input runs its action on the main thread, as its shortcut does.
						foreach (var spec in _specButtons)
						{
							if (string.Compare(spec.GPIButton, gpiDesc.GpiName, true) == 0)
							{
								// Special actions are queued to the UI thread because AbortAll,
								// StopAll and Take touch controls.
								Dispatcher.BeginInvoke(new Action(() =>
								{
									if (string.Compare(spec.Name, "Abort all", true) == 0)
										AbortAll();
									else if (string.Compare(spec.Name, "Stop all", true) == 0)
										StopAll();
									else if (string.Compare(spec.Name, "Take", true) == 0)
										Take();
								}));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Proc for the "In main thread call button callback"
		/// </summary>
		/// <param name="buttonInfo"></param>
		private void OnButtonClick(object buttonInfo)
		{
			// Takes object so it can be used as a callback; a queued call checks IsRun only when
			// it executes on the UI thread, so an input that arrives just before Stop is dropped.
			ButtonInfo bI = buttonInfo as ButtonInfo;
			if (bI != null)
			{
				if (Dispatcher.CheckAccess() == false)
				{
					Dispatcher.BeginInvoke(new Action(() =>
					{
						if (IsRun)
						{
							ButtonClick(bI);
						}
					}));
				}
				else
				{
					if (IsRun)
					{
						ButtonClick(bI);
					}
				}
			}
		}

		/// <summary>
		/// On title animation running - thread unsafe
		/// </summary>
		/// <param name="titlePlugin"></param>
		private void OnTitleAnimationRunningLocal(ITitlePluginExt titlePlugin)
		{
			// Finds the button by the plug-in reference of its region and recolours only the first
			// match with the "running" brushes from options.
			foreach (KeyValuePair<ButtonInfo, TitlePluginRegion> kvp in _buttons)
			{
				TitlePluginRegion region = kvp.Value;
				if (region != null && region.TitlePlugin == titlePlugin)
				{
					ButtonInfo bi = kvp.Key;
					bi.Button.Background = _options.RunningStateBrush;
					bi.Button.Foreground = _options.RunningStateForeBrush;
					return;
				}
			}
		}

		/// <summary>
		/// On title animation running - thread safe
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnTitleAnimationRunning(object sender, EventArgs e)
		{
			// Animator events can fire off the UI thread; BeginInvoke queues the recolour and
			// returns without waiting for it.
			ITitlePluginExt titlePlugin = sender as ITitlePluginExt;
			if (titlePlugin != null)
			{
				if (!Dispatcher.CheckAccess())
				{
					Dispatcher.BeginInvoke(new Action(() =>
					{
						OnTitleAnimationRunningLocal(titlePlugin);
					}));
				}
				else
				{
					OnTitleAnimationRunningLocal(titlePlugin);
				}
			}
		}

		/// <summary>
		/// On title animation run - thread unsafe
		/// </summary>
		/// <param name="titlePlugin"></param>
		private void OnTitleAnimationRunLocal(ITitlePluginExt titlePlugin)
		{
			// Same lookup as the running handler, using the "run" brushes.
			foreach (KeyValuePair<ButtonInfo, TitlePluginRegion> kvp in _buttons)
			{
				TitlePluginRegion region = kvp.Value;
				if (region != null && region.TitlePlugin == titlePlugin)
				{
					ButtonInfo bi = kvp.Key;
					bi.Button.Background = _options.RunStateBrush;
					bi.Button.Foreground = _options.RunStateForeBrush;
					return;
				}
			}
		}

		/// <summary>
		/// On title animation run - thread safe
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnTitleAnimationRun(object sender, EventArgs e)
		{
			ITitlePluginExt titlePlugin = sender as ITitlePluginExt;
			if (titlePlugin != null)
			{
				if (!Dispatcher.CheckAccess())
				{
					Dispatcher.BeginInvoke(new Action(() =>
					{
						OnTitleAnimationRunLocal(titlePlugin);
					}));
				}
				else
				{
					OnTitleAnimationRunLocal(titlePlugin);
				}
			}
		}

		/// <summary>
		/// On title animation stopping - thread unsafe
		/// </summary>
		/// <param name="titlePlugin"></param>
		private void OnTitleAnimationStoppingLocal(ITitlePluginExt titlePlugin)
		{
			// Same lookup, using the "stopping" brushes.
			foreach (KeyValuePair<ButtonInfo, TitlePluginRegion> kvp in _buttons)
			{
				TitlePluginRegion region = kvp.Value;
				if (region != null && region.TitlePlugin == titlePlugin)
				{
					ButtonInfo bi = kvp.Key;
					bi.Button.Background = _options.StoppingStateBrush;
					bi.Button.Foreground = _options.StoppingStateForeBrush;
					return;
				}
			}
		}

		/// <summary>
		/// On title animation stopping- thread safe
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnTitleAnimationStopping(object sender, EventArgs e)
		{
			ITitlePluginExt titlePlugin = sender as ITitlePluginExt;
			if (titlePlugin != null)
			{
				if (!Dispatcher.CheckAccess())
				{
					Dispatcher.BeginInvoke(new Action(() =>
					{
						OnTitleAnimationStoppingLocal(titlePlugin);
					}));
				}
				else
				{
					OnTitleAnimationStoppingLocal(titlePlugin);
				}
			}
		}

		/// <summary>
		/// On title animation stopped - thread safe
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void OnTitleAnimationStopped(object sender, EventArgs e)
		{
			// Public so code outside this window can raise the stopped handling; it is also
			// subscribed to each animator in PreStartInit.
			ITitlePluginExt titlePlugin = sender as ITitlePluginExt;
			if (titlePlugin != null)
			{
				if (!Dispatcher.CheckAccess())
				{
					Dispatcher.BeginInvoke(new Action(() =>
					{
						OnTitleAnimationStoppedLocal(titlePlugin);
					}));
				}
				else
				{
					OnTitleAnimationStoppedLocal(titlePlugin);
				}
			}
		}

		/// <summary>
		/// On title animation stopped - thread unsafe
		/// </summary>
		/// <param name="titlePlugin"></param>
		private void OnTitleAnimationStoppedLocal(ITitlePluginExt titlePlugin)
		{
			// A title that finished on its own leaves the started list here, is aborted to release
			// the region, and its button gets back the idle colours.
			foreach (KeyValuePair<ButtonInfo, TitlePluginRegion> kvp in _buttons)
			{
				TitlePluginRegion region = kvp.Value;
				if (region != null && region.TitlePlugin == titlePlugin)
				{
					// Locked because ButtonClick, StopAll and AbortAll change the same list.
					lock (_startedTitlePluginRegions)
					{
						var bi = kvp.Key;
						_startedTitlePluginRegions.Remove(region);
						region.Abort();
						bi.Button.Background = _btnPrevBrush;
						bi.Button.Foreground = _btnPrevForeBrush;
						return;
					}
				}
			}
		}

		/// <summary>
		/// On title animation error - thread safe
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		internal void OnTitleAnimationError(object sender, TitleAnimationErrorEventArgs e)
		{
			ITitlePluginExt titlePlugin = sender as ITitlePluginExt;
			// The exception travels in the event's Tag; a missing Tag or args give a null
			// exception.
			Exception ex = e?.Tag as Exception;
			if (titlePlugin != null)
			{
				if (!this.Dispatcher.CheckAccess())
				{
					Dispatcher.BeginInvoke(new Action(() =>
					{
						OnTitleAnimationErrorLocal(titlePlugin, ex);
					}));
				}
				else
				{
					OnTitleAnimationErrorLocal(titlePlugin, ex);
				}
			}
		}

		/// <summary>
		/// On title animation error - thread unsafe
		/// </summary>
		/// <param name="titlePlugin"></param>
		private void OnTitleAnimationErrorLocal(ITitlePluginExt titlePlugin, Exception ex)
		{
			// Tears down the region exactly as the stopped handler does before reporting the
			// error.
			foreach (KeyValuePair<ButtonInfo, TitlePluginRegion> kvp in _buttons)
			{
				TitlePluginRegion region = kvp.Value;
				if (region != null && region.TitlePlugin == titlePlugin)
				{
					lock (_startedTitlePluginRegions)
					{
						var bi = kvp.Key;
						_startedTitlePluginRegions.Remove(region);
						region.Abort();
						bi.Button.Background = _btnPrevBrush;
						bi.Button.Foreground = _btnPrevForeBrush;
						// Shows a message only when the plug-in or the exception type differs from
						// the last one shown; for example two IOExceptions in a row from the same
						// plug-in produce one box, and a following InvalidOperationException
						// produces a second.
						if (!ReferenceEquals(_lastErrorPlugin, titlePlugin) || ex.GetType() != _lastExceptionType)
						{
							_lastErrorPlugin = titlePlugin;
							_lastExceptionType = ex.GetType();

							MessageBox.Show(string.Format("Error in plug-in '{0}'. {1}",
								(titlePlugin != null ? titlePlugin.Name : "Unknown"), ex.Message),
								Title, MessageBoxButton.OK, MessageBoxImage.Error);
						}
						return;
					}
				}
			}
		}

		/// <summary>
		/// On render thread error
		/// </summary>
		/// <param name="errorMsg"></param>
		private void OnRenderThreadError(string errorMsg)
		{
			// Stops the whole run before showing the message, so a failed start or a failed
			// abort-all leaves nothing half running.
			Stop();
			MessageBox.Show(errorMsg, Title, MessageBoxButton.OK, MessageBoxImage.Error);
		}

		/// <summary>
		/// On title animation paused (Preview) - thread unsafe
		/// </summary>
		/// <param name="titlePlugin"></param>
		/// <param name="bPaused"></param>
		private void OnTitleAnimationPausedLocal(ITitlePluginExt titlePlugin, bool bPaused, int atFrameNumber)
		{
			foreach (KeyValuePair<ButtonInfo, TitlePluginRegion> kvp in _buttons)
			{
				TitlePluginRegion region = kvp.Value;
				if (region != null && region.TitlePlugin == titlePlugin)
				{
					// Forwards a preview pause or resume to the region at the frame reported by
					// the plug-in.
					if (bPaused)
					{
						region.PauseAtFrame(atFrameNumber);
					}
					else
					{
						region.UnpausedAtFrame(atFrameNumber);
					}
					return;
				}
			}
		}

		/// <summary>
		/// On title animation paused (Preview) - thread safe
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnTitleAnimationPaused(object sender, TitleAnimationPausedEventArgs e)
		{
			ITitlePluginExt titlePlugin = sender as ITitlePluginExt;
			if (titlePlugin != null)
			{
				if (!Dispatcher.CheckAccess())
				{
					Dispatcher.BeginInvoke(new Action(() =>
					{
						// The event args are captured by the queued lambda and read when it runs
						// on the UI thread.
						OnTitleAnimationPausedLocal(titlePlugin, e.Paused, e.FrameNumber);
					}));
				}
				else
				{
					OnTitleAnimationPausedLocal(titlePlugin, e.Paused, e.FrameNumber);
				}
			}
		}

		/// <summary>
		/// On title animation stop at frame  - thread unsafe
		/// </summary>
		/// <param name="titlePlugin"></param>
		private void OnTitleAnimationStoppedAtFrameLocal(ITitlePluginExt titlePlugin, int atFrameNumber)
		{
			foreach (KeyValuePair<ButtonInfo, TitlePluginRegion> kvp in _buttons)
			{
				TitlePluginRegion region = kvp.Value;
				if (region != null && region.TitlePlugin == titlePlugin)
				{
					// Asks the region owning this plug-in to stop at the given frame; only the
					// first matching region is told.
					region.StopAtFrame(atFrameNumber);
					return;
				}
			}
		}

		/// <summary>
		/// On title animation stop at frame - thread safe
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnTitleAnimationStoppedAtFrame(object sender, TitleAnimationStopAtFrameEventArgs e)
		{
			ITitlePluginExt titlePlugin = sender as ITitlePluginExt;
			if (titlePlugin != null)
			{
				if (!Dispatcher.CheckAccess())
				{
					Dispatcher.BeginInvoke(new Action(() =>
					{
						OnTitleAnimationStoppedAtFrameLocal(titlePlugin, e.FrameNumber);
					}));
				}
				else
				{
					OnTitleAnimationStoppedAtFrameLocal(titlePlugin, e.FrameNumber);
				}
			}
		}

		#endregion

		#region Internal methods

		/// <summary>
		/// Do not call it before PreInitRenderThread
		/// </summary>
		private void PreStartInit()
		{
			try
			{
				// Clears the missing-elements panel left from the previous run.
				absentElementCtrl.Elements = null;
				absentElementCtrl.FileName = string.Empty;

				// Players and the FIFO pool must be ready before any region is initialized,
				// because each region receives a new player and the pool.
				_playersFactory.Initialize(_options);
				_fifoPool.Initialize(_options.FifoSize, 50);
				_titleTarget = new SLTitleTarget();
				// The title target is created anew on every start and connected according to the
				// current options.
				TitleTargetHelper.Instance.ConnectTitleTarget(_titleTarget, _options);
				try
				{
					// Pins the process to the options' processor bitmask; a mask the system
					// rejects is ignored.
					Process.GetCurrentProcess().ProcessorAffinity = (IntPtr)_options.Affinity;
				}
				catch
				{
				}

				try
				{
					// The VHL info service is optional: if it fails to start, regions are
					// initialized with null instead.
					_getVhlInfo = new SLGetVHLInfo();
					_getVhlInfo.InitService();
				}
				catch
				{
					_getVhlInfo = null;
				}

				foreach (var kvp in _buttons)
				{
					var bI = kvp.Key;
					// Null and disabled buttons are skipped, so their regions get no player,
					// animator or event subscriptions.
					if (bI?.Disabled == false)
					{
						// Captures the button's own colours as idle colours only if no idle brush
						// has been stored yet.
						if (_btnPrevBrush == null)
						{
							_btnPrevBrush = bI.Button.Background;
						}
						if (_btnPrevForeBrush == null)
						{
							_btnPrevForeBrush = bI.Button.Foreground;
						}
						TitlePluginRegion region = kvp.Value;
						// Order matters: player, then animator, then animator initialization with
						// the pool, then the region initialization that uses them; the same five
						// events are removed in PreStopDeinit.
						if (region != null && kvp.Key.TitlePlugin != null)
						{
							region.AddPlayer(_playersFactory.CreateSLRegionPlayer());
							region.SetAnimator(kvp.Key.TitlePlugin as IAnimator);
							(kvp.Key.TitlePlugin as IAnimator)?.Initialize(kvp.Key.ProcessorsUse, _options.FifoSize, _fifoPool);
							region.Initialize(kvp.Key.TitlePlugin, kvp.Key.ProcessorsUse, _getVhlInfo, _options.FifoSize, this, _fifoPool);
							region.Animator.TitleAnimationRun += OnTitleAnimationRun;
							region.Animator.TitleAnimationRunning += OnTitleAnimationRunning;
							region.Animator.TitleAnimationStopping += OnTitleAnimationStopping;
							region.Animator.TitleAnimationStopped += OnTitleAnimationStopped;
							region.Animator.TitleAnimationError += OnTitleAnimationError;
						}
					}
				}

				// Setting this to true runs OnUseShortCutsInRunTimeChanged, which registers the
				// shortcuts.
				UseShortCutsInRunTime = true;
			}
			catch (Exception ex)
			{
				// Any failure during preparation calls Stop, which deinitializes what was set up
				// and clears IsRun.
				OnRenderThreadError(ex.Message);
			}
		}

		/// <summary>
		/// Do not call it before PreStopDeinit
		/// </summary>
		private void PreStopDeinit()
		{
			try
			{
				absentElementCtrl.Elements = null;
				absentElementCtrl.FileName = string.Empty;

				lock (_startedTitlePluginRegions)
				{
					// Restores every button, including those hidden or recoloured during the run,
					// before the regions are torn down.
					foreach (KeyValuePair<ButtonInfo, TitlePluginRegion> kvp in _buttons)
					{
						var bI = kvp.Key;
						bI.Button.Background = _btnPrevBrush;
						bI.Button.Foreground = _btnPrevForeBrush;
						bI.Button.Visibility = Visibility.Visible;
						TitlePluginRegion region = kvp.Value;
						if (region != null)
						{
							// Unsubscribes under the same plug-in check used when subscribing, so
							// regions that were never wired are only deinitialized.
							if (region.TitlePlugin != null)
							{
								region.Animator.TitleAnimationRun -= OnTitleAnimationRun;
								region.Animator.TitleAnimationRunning -= OnTitleAnimationRunning;
								region.Animator.TitleAnimationStopping -= OnTitleAnimationStopping;
								region.Animator.TitleAnimationStopped -= OnTitleAnimationStopped;
								region.Animator.TitleAnimationError -= OnTitleAnimationError;
							}
							// Teardown mirrors PreStartInit in reverse: deinitialize the region,
							// drop its players, detach the animator, then deinitialize the
							// animator itself.
							region.Deinitialize();
							region.RemoveAllPlayers();
							region.SetAnimator(null);
							(kvp.Key.TitlePlugin as IAnimator)?.Deinitialize();
						}
					}
					if (_getVhlInfo != null)
					{
						_getVhlInfo.ReleaseService();
					}
					// The title target and VHL service are dropped here so the next Start creates
					// fresh ones.
					_startedTitlePluginRegions.Clear();
					_titleTarget = null;
					_getVhlInfo = null;
					// Unregistering picks its branch from the current UseGlobalShortcuts option,
					// so it removes the handler only if that option is the same as when
					// RegisterShortCuts ran.
					UseShortCutsInRunTime = false;
					// Pool and players factory are released last, after no region refers to them.
					_fifoPool.Deinitialize();
					_playersFactory.Deinitialize();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void RegisterShortCuts()
		{
			// Global hot keys work even when the window has no focus; otherwise only key presses
			// inside this window are seen through PreviewKeyDown.
			if (_options.UseGlobalShortcuts == true)
			{
				_keyboardHandler.RegisterHotKeys();
			}
			else
			{
				this.PreviewKeyDown += MainWindow_PreviewKeyDown;
			}
		}

		private void UnregisterShortCuts()
		{
			if (_options.UseGlobalShortcuts == true)
			{
				_keyboardHandler.UnregisterHotKeys();
			}
			else
			{
				this.PreviewKeyDown -= MainWindow_PreviewKeyDown;
			}
		}

		private void MainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Auto-repeat is ignored so holding a key toggles a title once; Handled is set only
			// when OnKeyDownInternal reports a match.
			if (e.IsRepeat == false)
			{
				e.Handled = OnKeyDownInternal(e.Key);
			}
		}

		private void Start()
		{
			try
			{
				// Nothing is initialized when the device check fails, so IsRun stays false and no
				// thread starts.
				if (TitleTargetHelper.Instance.CheckDeviceSecurity(_options) == false)
				{
					MessageBox.Show(string.Format(StringResources.Error_NoRegistration, _options.TitleTargetName),
						Title, MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}
				// IsRun is set before PreStartInit so that EnableButtonsOnGrid enables the
				// buttons; if PreStartInit fails, its Stop call resets the flag.
				IsRun = true;
				PreStartInit();
				EnableButtonsOnGrid();
				if (_gpiMgr != null)
				{
					// The stop event must be reset before a new thread starts polling, otherwise
					// the loop would exit at once; a thread that still exists is reused rather
					// than duplicated.
					_gpiThreadStopEvent.Reset();
					if (_gpiThread == null)
					{
						_gpiThread = new Thread(GPIThreadStart);
						_gpiThread.Start(this);
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void Stop()
		{
			// Regions are torn down before IsRun is cleared and the poller is signalled; Stop is
			// also called when nothing is running, for example from Window_Closing.
			PreStopDeinit();
			IsRun = false;
			EnableButtonsOnGrid();
			_gpiThreadStopEvent.Set();
			// Waits up to 5 seconds for the poller to leave its loop, then falls back to
			// Thread.Abort and ignores any failure of that call.
			if (_gpiThread != null && _gpiThread.Join(5000) == false)
			{
				try
				{
					_gpiThread.Abort();
				}
				catch
				{
				}
			}
			_gpiThread = null;
		}

		private void Reset()
		{
			// While running, the collections are left untouched; options, special buttons and
			// preview placement are never cleared here.
			if (IsRun == false)
			{
				_buttons.Clear();
				_buttonsIDs.Clear();
				_gridColumnCount = s_defaultColumnCount;
				_gridRowCount = s_defaultRowCount;
				_canvases.Clear();
			}
		}

		private void Save(string fileName)
		{
			try
			{
				// An empty file name returns silently and leaves IsUnsave unchanged.
				if (string.IsNullOrEmpty(fileName))
				{
					return;
				}
				XmlDocument doc = new XmlDocument();
				XmlElement docRoot = doc.CreateElement(s_xmlFieldRootElement);
				// Grid size and preview placement are stored as attributes of the root element.
				docRoot.SetAttribute(s_xmlFieldRowCount, _gridRowCount.ToString());
				docRoot.SetAttribute(s_xmlFieldColumnCount, _gridColumnCount.ToString());

				docRoot.SetAttribute(s_xmlFieldPreviewColumn, Grid.GetColumn(_previewCtrl).ToString());
				docRoot.SetAttribute(s_xmlFieldPreviewColumnSpan, Grid.GetColumnSpan(_previewCtrl).ToString());
				docRoot.SetAttribute(s_xmlFieldPreviewRow, Grid.GetRow(_previewCtrl).ToString());
				docRoot.SetAttribute(s_xmlFieldPreviewRowSpan, Grid.GetRowSpan(_previewCtrl).ToString());
				// bool.ToString writes "True" or "False", which bool.TryParse in Load reads back.
				docRoot.SetAttribute(s_xmlFieldShowPreview, _bShowPreview.ToString());

				doc.AppendChild(docRoot);
				foreach (var specBtn in _specButtons)
				{
					// One element per special action named by its XmlFieldName; Key and Modifier
					// are saved as integer enum values only when a shortcut exists.
					XmlElement specElem = doc.CreateElement(specBtn.XmlFieldName);
					if (specBtn.ShortCut != null)
					{
						int key = (int)specBtn.ShortCut.Key;
						int mod = (int)specBtn.ShortCut.Modifier;
						specElem.SetAttribute(s_xmlFieldKey, key.ToString());
						specElem.SetAttribute(s_xmlFieldModifier, mod.ToString());
					}
					specElem.SetAttribute(s_xmlFieldSpecGPIButton, specBtn.GPIButton);
					docRoot.AppendChild(specElem);
				}

				foreach (KeyValuePair<ButtonInfo, TitlePluginRegion> kvp in _buttons)
				{
					if (kvp.Key != null)
					{
						XmlElement el = doc.CreateElement(s_xmlFieldButtonInfo);
						// Each ButtonInfo and CanvasInfo writes its own contents into the element
						// it is given.
						kvp.Key.save(el);
						docRoot.AppendChild(el);
					}
				}

				foreach (CanvasInfo cI in _canvases)
				{
					XmlElement el = doc.CreateElement(s_xmlCanvasInfo);
					cI.save(el, doc);
					docRoot.AppendChild(el);
				}

				XmlElement optElem = doc.CreateElement(s_xmlFieldOptions);
				_options.save(optElem);
				docRoot.AppendChild(optElem);
				// Overwrites the file and only then clears the unsaved mark, so a failed write
				// keeps the '*' in the title.
				doc.Save(fileName);
				IsUnsave = false;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void Load(string fileName)
		{
			try
			{
				// Reset runs first so the loaded buttons replace the current ones rather than
				// being added to them.
				Reset();
				XmlDocument doc = new XmlDocument();
				doc.Load(fileName);
				// The root element name is compared case-insensitively; any other root stops
				// loading with a format message.
				if (string.Compare(doc.DocumentElement.Name, s_xmlFieldRootElement, true, CultureInfo.InvariantCulture) != 0)
				{
					MessageBox.Show("Unsupported file's format", Title, MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}
				// int.TryParse writes 0 when an attribute is missing or not a number, so such a
				// file gives zero rows or columns rather than the defaults.
				int.TryParse(doc.DocumentElement.GetAttribute(s_xmlFieldRowCount), out _gridRowCount);
				int.TryParse(doc.DocumentElement.GetAttribute(s_xmlFieldColumnCount), out _gridColumnCount);
				int tmp = 0;
				int.TryParse(doc.DocumentElement.GetAttribute(s_xmlFieldPreviewColumn), out tmp);
				Grid.SetColumn(_previewCtrl, tmp);
				int.TryParse(doc.DocumentElement.GetAttribute(s_xmlFieldPreviewColumnSpan), out tmp);
				// Spans of zero or less become 1; for example a missing PreviewColumnSpan yields
				// span 1, while a missing PreviewColumn yields column 0.
				Grid.SetColumnSpan(_previewCtrl, tmp <= 0 ? 1 : tmp);
				int.TryParse(doc.DocumentElement.GetAttribute(s_xmlFieldPreviewRow), out tmp);
				Grid.SetRow(_previewCtrl, tmp);
				int.TryParse(doc.DocumentElement.GetAttribute(s_xmlFieldPreviewRowSpan), out tmp);
				Grid.SetRowSpan(_previewCtrl, tmp <= 0 ? 1 : tmp);
				// A missing or unreadable ShowPreview attribute means false.
				bool.TryParse(doc.DocumentElement.GetAttribute(s_xmlFieldShowPreview), out _bShowPreview);
				foreach (XmlNode node in doc.DocumentElement.SelectNodes(s_xmlFieldButtonInfo))
				{
					ButtonInfo bI = new ButtonInfo();
					bI.load(node as XmlElement, _titlePluginMgr);
					// Every loaded button gets a fresh region; a duplicate button ID makes Add
					// throw, which jumps to the catch below, shows the error and resets.
					_buttons.Add(bI, new TitlePluginRegion());
					_buttonsIDs.Add(bI.Button.ID, bI);
				}

				foreach (XmlNode node in doc.DocumentElement.SelectNodes(s_xmlCanvasInfo))
				{
					CanvasInfo cI = new CanvasInfo();
					cI.load(node as XmlElement, _titlePluginMgr);
					_canvases.Add(cI);
				}

				// Options are loaded before the affinity and the error-window visibility below are
				// applied from them.
				_options.load(doc.DocumentElement.SelectSingleNode(s_xmlFieldOptions) as XmlElement);
				try
				{
					Process.GetCurrentProcess().ProcessorAffinity = (IntPtr)_options.Affinity;
				}
				catch
				{
				}

				absentElementCtrl.Visibility = _options.IsShowErrorWindow ? Visibility.Visible : Visibility.Collapsed;

				// Errors while reading special buttons are ignored; actions whose element is
				// missing keep the shortcut and input they already had.
				try
				{
					// parsing special buttons
					foreach (var specBtn in _specButtons)
					{
						XmlElement specElem = doc.DocumentElement.SelectSingleNode(specBtn.XmlFieldName) as XmlElement;
						if (specElem != null)
						{
							var shortCut = new ShortCutKey();
							int intPart = 0;
							int.TryParse(specElem.GetAttribute(s_xmlFieldKey), out intPart);
							// The integers are cast back to Key and ModifierKeys exactly as Save
							// wrote them.
							shortCut.Key = (Key)intPart;
							int.TryParse(specElem.GetAttribute(s_xmlFieldModifier), out intPart);
							shortCut.Modifier = (ModifierKeys)intPart;
							specBtn.ShortCut = shortCut;
							specBtn.GPIButton = specElem.GetAttribute(s_xmlFieldSpecGPIButton);
						}
					}
				}
				catch
				{
				}

				IsUnsave = false;
				// The grid is rebuilt only after buttons, canvases and options are all in place,
				// because arranging links plug-ins to canvas data objects.
				ArrangeButtonsOnGrid();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
				Reset();
			}
		}

		private void New()
		{
			try
			{
				Reset();
				ArrangeButtonsOnGrid();
				// A new project gets a default file name under the user's application-data folder,
				// so Save has a path without asking.
				SetConfigFileName(Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
					"SLSportTileProject\\Untitled.SLSportTitleCfg"));
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
				Reset();
			}
		}

		/// <summary>
		/// Add preview item to the grid
		/// </summary>
		private void AddPreviewToGrid()
		{
			// Adds the preview control only once, so repeated calls do not insert it twice.
			if (buttonsGrid.Children.Contains(_previewCtrl) == false)
			{
				buttonsGrid.Children.Add(_previewCtrl);
			}
		}

		/// <summary>
		/// Removes preview from the grid
		/// </summary>
		private void RemovePreviewFromGrid()
		{
			buttonsGrid.Children.Remove(_previewCtrl);
		}

		/// <summary>
		/// Elements
		/// </summary>
		private void ArrangeButtonsOnGrid()
		{
			// Rebuilds the grid from scratch: new row and column definitions, all children removed
			// and their data-object links dropped, then buttons, canvases and preview added back.
			SetButtonsGridParams();
			RemoveButtonsFromGrid();
			UserControl panel = null;
			foreach (KeyValuePair<ButtonInfo, TitlePluginRegion> kvp in _buttons)
			{
				// A plug-in with its own GUI gets a StackPanel placed in the button's cell that
				// holds the button followed by the plug-in's control.
				var titlePluginWithGui = kvp.Key.TitlePlugin as ITitlePluginWithGUI;
				if (titlePluginWithGui == null)
				{
					buttonsGrid.Children.Add(kvp.Key.Button);
				}
				else
				{
					titlePluginWithGui.GetGUIControl(out panel);
					var stackPanel = new StackPanel();
					stackPanel.Background = SystemColors.WindowBrush;
					stackPanel.VerticalAlignment = VerticalAlignment.Stretch;
					stackPanel.HorizontalAlignment = HorizontalAlignment.Stretch;
					Grid.SetColumn(stackPanel, Grid.GetColumn(kvp.Key.Button));
					Grid.SetColumnSpan(stackPanel, Grid.GetColumnSpan(kvp.Key.Button));
					Grid.SetRow(stackPanel, Grid.GetRow(kvp.Key.Button));
					Grid.SetRowSpan(stackPanel, Grid.GetRowSpan(kvp.Key.Button));
					stackPanel.Children.Add(kvp.Key.Button);
					if (panel != null)
					{
						stackPanel.Children.Add(panel);
					}
					buttonsGrid.Children.Add(stackPanel);
				}

				// Click handlers and idle colours are applied only to enabled buttons; disabled
				// ones stay in the grid without reacting.
				if (!kvp.Key.Disabled)
				{
					kvp.Key.Button.Click += GridButtons_Click;
					kvp.Key.Button.MouseRightButtonUp += GridButtons_RClick;

					kvp.Key.Button.Background = _btnPrevBrush;
					kvp.Key.Button.Foreground = _btnPrevForeBrush;
					// A title data-object user is linked to the first canvas that exposes an
					// ITitleDataObject, whereas a general data-object user is linked to every
					// canvas that exposes one.
					if (kvp.Key.TitlePlugin is ITitleDataObjectUser)
					{
						var dataUser = kvp.Key.TitlePlugin as ITitleDataObjectUser;
						foreach (var canvas in _canvases)
						{
							if (canvas.TitlePlugin is ITitleDataObject)
							{
								dataUser.SetDataObject(canvas.TitlePlugin as ITitleDataObject);
								break; // only one data object per user is supported
							}
						}
					}
					if (kvp.Key.TitlePlugin is IGeneralDataObjectUser)
					{
						var userGen = kvp.Key.TitlePlugin as IGeneralDataObjectUser;
						foreach (var canvas in _canvases)
						{
							if (canvas.TitlePlugin is IGeneralDataObject)
							{
								userGen.AddDataObject(canvas.TitlePlugin as IGeneralDataObject);
							}
						}
					}
				}
			}
			// Enablement is applied after all buttons are in the grid and before canvases are
			// added.
			EnableButtonsOnGrid();
			// arranging canvases
			foreach (CanvasInfo cI in _canvases)
			{
				buttonsGrid.Children.Add(cI.Canvas);
				// A canvas that consumes general data is linked to every other canvas's data
				// object, excluding itself.
				if (cI.TitlePlugin is IGeneralDataObjectUser)
				{
					var userGen = cI.TitlePlugin as IGeneralDataObjectUser;
					foreach (var canvas in _canvases)
					{
						if (canvas.TitlePlugin is IGeneralDataObject && !ReferenceEquals(canvas, cI))
						{
							userGen.AddDataObject(canvas.TitlePlugin as IGeneralDataObject);
						}
					}
				}
				if (cI.TitlePlugin != null)
				{
					try
					{
						// A canvas whose FillView throws is skipped so the remaining canvases
						// still fill.
						cI.TitlePlugin.FillView();
					}
					catch
					{
					}
				}
			}

			// The preview is placed in or removed from the grid according to the current
			// ShowPreview setting.
			if (_bShowPreview)
			{
				AddPreviewToGrid();
			}
			else
			{
				RemovePreviewFromGrid();
			}
		}

		private void EnableButtonsOnGrid()
		{
			foreach (ButtonInfo bI in _buttons.Keys)
			{
				// A button is enabled only while running, not marked disabled and with a plug-in;
				// disabled buttons get grey text instead of the idle colour.
				bI.Button.IsEnabled = IsRun && (!bI.Disabled) && bI.TitlePlugin != null;
				bI.Button.Foreground = bI.Button.IsEnabled ? _btnPrevForeBrush : SystemColors.GrayTextBrush;
			}
		}

		private void RemoveButtonsFromGrid()
		{
			foreach (var child in buttonsGrid.Children)
			{
				ButtonWithID button = child as ButtonWithID;
				if (button != null)
				{
					// Handlers are detached only from buttons that are direct children of the
					// grid.
					button.Click -= GridButtons_Click;
					button.MouseRightButtonUp -= GridButtons_RClick; 
				}
			}
			buttonsGrid.Children.Clear();

			foreach (var canvas in _canvases)
			{
				if (canvas.TitlePlugin != null)
				{
					// Clears registrations and user links held by canvas data objects so that
					// ArrangeButtonsOnGrid can rebuild them without duplicates.
					if (canvas.TitlePlugin is ITitleDataObject)
					{
						var dataObject = canvas.TitlePlugin as ITitleDataObject;
						dataObject.UnregisterAllTypes();
					}
					if (canvas.TitlePlugin is IGeneralDataObject)
					{
						var genericObj = canvas.TitlePlugin as IGeneralDataObject;
						genericObj.RemoveFromAllUsers();
					}
				}
			}
		}

		private void SetButtonsGridParams()
		{
			buttonsGrid.RowDefinitions.Clear();
			buttonsGrid.ColumnDefinitions.Clear();
			for (int r = 0; r < _gridRowCount; r++)
			{
				RowDefinition row = new RowDefinition();
				// Rows are a fixed 40 pixels and columns share the width equally; the default 3
				// rows by 1 column gives a 120-pixel-high, full-width grid.
				row.Height = new GridLength(40, GridUnitType.Pixel);
				buttonsGrid.RowDefinitions.Add(row);
			}
			for (int c = 0; c < _gridColumnCount; c++)
			{
				ColumnDefinition column = new ColumnDefinition();
				column.Width = new GridLength(1, GridUnitType.Star);
				buttonsGrid.ColumnDefinitions.Add(column);
			}
		}

		/// <summary>
		/// Toggles one button's title: a started region is stopped, or aborted if it is still
		/// waiting for Take; a stopped region is started, optionally as a preview waiting for Take.
		/// </summary>
		private void ButtonClick(ButtonInfo buttonInfo)
		{
			TitlePluginRegion region = null;
			try
			{
				// search for button
				if (_buttons.ContainsKey(buttonInfo))
				{
					region = _buttons[buttonInfo];
					// Clearing these lets the next error from any plug-in be reported again.
					_lastExceptionType = null;
					_lastErrorPlugin = null;
					if (region != null)
					{
						// search for the running plug-in
						lock (_startedTitlePluginRegions)
						{
							// A preview still waiting for Take is aborted at once and leaves the
							// list here; any other started title gets Stop and stays in the list
							// until the stopped event removes it.
							if (_startedTitlePluginRegions.Contains(region))
							{
								// BUG_FIX: lock on preview and click again - frezed
								if (region.WaitTake && !region.Took)
								{
									buttonInfo.Button.Background = _btnPrevBrush;
									buttonInfo.Button.Foreground = _btnPrevForeBrush;
									region.TakeEvent.Reset();
									region.Abort();
									_startedTitlePluginRegions.Remove(region);
								}
								else
								{
									// If Stop refuses, the click is ignored and the preview state
									// is left as it was.
									if (!region.Stop())
									{
										return;
									}
								}
								// Hides the preview when the region just stopped was the one
								// waiting for Take.
								if (region == _lastPreviewTitleRegion)
								{
									_previewCtrl.HidePreview();
									_lastPreviewTitleRegion.WaitTake = false;
									_lastPreviewTitleRegion = null;
								}
							}
							else
							{
								// unlock waiting take plugin if had
								if (_startedTitlePluginRegions.Count > 0)
								{
									TitlePluginRegion waitingRegion = null;
									foreach (TitlePluginRegion pl in _startedTitlePluginRegions)
									{
										if (pl.WaitTake && !pl.Took)
										{
											waitingRegion = pl;
											break;
										}
									}
									if (waitingRegion != null)
									{
										ButtonInfo bi = null;
										foreach (KeyValuePair<ButtonInfo, TitlePluginRegion> kvp in _buttons)
										{
											if (kvp.Value == waitingRegion)
											{
												bi = kvp.Key;
												break;
											}
										}
										if (bi != null)
										{
											bi.Button.Background = _btnPrevBrush;
											bi.Button.Foreground = _btnPrevForeBrush;
										}
										waitingRegion.TakeEvent.Reset();
										waitingRegion.Abort();
										_startedTitlePluginRegions.Remove(waitingRegion);
									}

								}

								var titlePlugin = buttonInfo.TitlePlugin;
								bool res = true;
								if (titlePlugin != null)
								{
									// For plug-ins that can check their XAML, missing elements are
									// listed in the absent-element panel, and a Hidden state ends
									// the click without starting anything.
									IXamlChecker xamlChecker = titlePlugin as IXamlChecker;
									if (xamlChecker != null)
									{
										var elementsDesc = new List<AbsentElementDesc>();
										PluginState enabled = default(PluginState);
										xamlChecker.CheckXAML(elementsDesc, ref enabled);
										string xamlFName;
										titlePlugin.GetXamlFile(out xamlFName);
										var absentElementsLst = new List<AbsentElementDesc>();
										foreach (var elem in elementsDesc)
										{
											if (!elem.Present)
											{
												absentElementsLst.Add(elem);
											}
										}
										absentElementCtrl.FileName = xamlFName;
										absentElementCtrl.Elements = absentElementsLst;
										if (enabled == PluginState.Hidden) // do not paint a final button and return;
										{
											return;
										}
									}
									// The plug-in may show a configuration dialog before running;
									// a false result cancels the start, and without a plug-in res
									// stays true.
									titlePlugin.ShowRunTimeConfigDialog(this, true, out res);
								}
								if (res)
								{
									var preview = titlePlugin as ITitlePluginWithPreview;
									// With preview shown and supported by the plug-in, the region
									// is started with WaitTake set and a reset TakeEvent, which
									// Take later sets.
									if (_bShowPreview && preview != null && preview.IsShowPreview())
									{
										_previewCtrl.ShowPreview(preview);
										_lastPreviewTitleRegion = region;
										_lastPreviewTitleRegion.TakeEvent.Reset();
										region.WaitTake = true;
										_startedTitlePluginRegions.Add(region);
										region.Start();
									}
									else
									{
										// Without preview the region is started directly and any
										// remembered preview region is forgotten.
										_lastPreviewTitleRegion = null;
										region.WaitTake = false;
										_startedTitlePluginRegions.Add(region);
										region.Start();
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// On failure the button's region is torn down as if its title had stopped, then
				// the error is shown.
				OnTitleAnimationStoppedLocal(region.TitlePlugin);
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Runs ButtonClick for every other button placed in the same row and column; for example
		/// two buttons in cell (2, 0) toggle together. Only direct grid children are found.
		/// </summary>
		private void ClickButtonInSameCell(ButtonWithID button)
		{
			if (!IsRun || (button == null))
			{
				return;
			}
			int col = Grid.GetColumn(button);
			int row = Grid.GetRow(button);
			foreach (var child in buttonsGrid.Children)
			{
				ButtonWithID btn = child as ButtonWithID;
				if (btn != null && !ReferenceEquals(btn, button) &&
					Grid.GetColumn(btn) == col && Grid.GetRow(btn) == row && _buttonsIDs.ContainsKey(btn.ID))
				{
					var bI = _buttonsIDs[btn.ID];
					ButtonClick(bI);
				}
			}
		}

		private void ResetCanvasesStates()
		{
			// Resets state held by canvases that act as general data objects; used before canvases
			// are replaced and when the window closes.
			foreach (var canvas in _canvases)
			{
				if (canvas.TitlePlugin != null)
				{
					if (canvas.TitlePlugin is IGeneralDataObject)
					{
						var genericObj = canvas.TitlePlugin as IGeneralDataObject;
						genericObj.ResetState();
					}
				}
			}
		}

		private void AbortAll()
		{
			try
			{
				// Every region is aborted, started or not, and all buttons return to the idle
				// colours; the started list and pending preview are cleared.
				lock (_startedTitlePluginRegions)
				{
					foreach (KeyValuePair<ButtonInfo, TitlePluginRegion> kvp in _buttons)
					{
						var bI = kvp.Key;
						bI.Button.Background = _btnPrevBrush;
						bI.Button.Foreground = _btnPrevForeBrush;
						TitlePluginRegion region = kvp.Value;
						if (region != null)
						{
							region.TakeEvent.Reset();
							region.Abort();
						}
					}
					_startedTitlePluginRegions.Clear();
					_lastPreviewTitleRegion = null;
					_previewCtrl.HidePreview();
				}
			}
			catch (Exception ex)
			{
				// An error here stops the whole run through OnRenderThreadError.
				OnRenderThreadError(ex.Message);
			}
		}

		private void StopAll()
		{
			try
			{
				lock (_startedTitlePluginRegions)
				{
					foreach (KeyValuePair<ButtonInfo, TitlePluginRegion> kvp in _buttons)
					{
						TitlePluginRegion region = kvp.Value;
						// Visits regions in button order and acts only on started ones.
						if (region != null && _startedTitlePluginRegions.Contains(region))
						{
							var bI = kvp.Key;
							// With a single started title, the call is delegated to ButtonClick so
							// preview handling matches a normal click; the lock is re-entrant, so
							// taking it again on the same thread works.
							if (_startedTitlePluginRegions.Count == 1)
							{
								ButtonClick(bI);
								return;
							}
							// Previews still waiting for Take are aborted at once; titles on air
							// get Stop and leave the list later through the stopped event.
							if (region.WaitTake && !region.Took)
							{
								region.TakeEvent.Reset();
								region.Abort();
								_startedTitlePluginRegions.Remove(region);
								bI.Button.Background = _btnPrevBrush;
								bI.Button.Foreground = _btnPrevForeBrush;
							}
							else
							{
								region.Stop();
							}
						}
					}
					_previewCtrl.HidePreview();
				}
			}
			catch (Exception ex)
			{
				OnRenderThreadError(ex.Message);
			}
		}

		private void Take()
		{
			try
			{
				// Releases the pending preview by setting its TakeEvent; with no pending preview
				// nothing happens.
				if (_lastPreviewTitleRegion != null)
				{
					_lastPreviewTitleRegion.TakeEvent.Set();
				}
			}
			catch (Exception ex)
			{
				OnTitleAnimationStoppedLocal(_lastPreviewTitleRegion.TitlePlugin);
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void UpdateData()
		{
			// Asks every canvas plug-in to refresh its view; a canvas that throws is skipped.
			foreach (var canvas in _canvases)
			{
				if (canvas.TitlePlugin != null)
				{
					try
					{
						canvas.TitlePlugin.FillView();
					}
					catch
					{
					}
				}
			}
		}

		#endregion

		#region MainWindow Events

		private void GridButtons_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				ButtonInfo bI = null;
				// Clicks outside a run are ignored, because buttons are toggled only while titles
				// can play.
				if (!IsRun)
				{
					return;
				}
				ButtonWithID button = sender as ButtonWithID;
				if (button != null && _buttonsIDs.ContainsKey(button.ID))
				{
					bI = _buttonsIDs[button.ID];
					ButtonClick(bI);
					// After the clicked button, any other buttons sharing its grid cell are
					// toggled too.
					ClickButtonInSameCell(button);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void GridButtons_RClick(object sender, MouseButtonEventArgs e)
		{
			try
			{
				ButtonWithID button = sender as ButtonWithID;
				if (button != null && _buttonsIDs.ContainsKey(button.ID))
				{
					ButtonInfo bI = _buttonsIDs[button.ID];
					if (_buttons.ContainsKey(bI))
					{
						// A right click opens the plug-in's runtime settings without starting it,
						// and works whether or not the program is running.
						var titlePlugin = _buttons[bI].TitlePlugin;
						if (titlePlugin != null)
						{
							bool res;
							titlePlugin.ShowRunTimeConfigDialog(this, false, out res);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void ConfigLayoutMI_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The dialog edits clones of buttons, canvases and special buttons, so cancelling
				// leaves the live project untouched.
				LayoutConfigDialog dlg = new LayoutConfigDialog(_titlePluginMgr, _gpiMgr);
				dlg.Owner = this;
				foreach (var canvas in _canvases)
				{
					dlg.CanvasesColl.Add(canvas.Clone() as CanvasInfo);
				}
				foreach (var spec in _specButtons)
				{
					dlg.SpecButtons.Add(spec.Clone() as SpecialButtonDesc);
				}
				dlg.RowsCount = _gridRowCount;
				dlg.ColumnsCount = _gridColumnCount;
				dlg.ButtonsColl.Clear();
				foreach (var kvp in _buttons)
				{
					dlg.ButtonsColl.Add(kvp.Key.Clone() as ButtonInfo);
				}
				var dlgRes = dlg.ShowDialog();
				if (dlgRes.HasValue && dlgRes.Value)
				{
					// On OK the lists are cleared and refilled in place, keeping the references
					// held by the keyboard handler, and every button gets a new region.
					_buttons.Clear();
					_buttonsIDs.Clear();
					foreach (var bItem in dlg.ButtonsColl)
					{
						_buttons.Add(bItem, new TitlePluginRegion());
						_buttonsIDs.Add(bItem.Button.ID, bItem);
					}
					_gridColumnCount = dlg.ColumnsCount;
					_gridRowCount = dlg.RowsCount;
					_specButtons.Clear();
					foreach (var specBtn in dlg.SpecButtons)
					{
						_specButtons.Add(specBtn);
					}
					// Old canvases are reset before they are discarded and replaced by the
					// dialog's canvases.
					ResetCanvasesStates();
					_canvases.Clear();
					foreach (var cInfo in dlg.CanvasesColl)
					{
						_canvases.Add(cInfo);
					} 
					// Rebuilds the grid from the new layout and marks the project unsaved.
					ArrangeButtonsOnGrid();
					IsUnsave = true;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void StartMI_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Start();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void StopMI_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Stop();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void NewMI_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Unsaved changes are offered for saving to the current file before the project is
				// replaced.
				if (IsUnsave && MessageBox.Show("Do you want to save configuration?", Title,
					MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				{
					Save(_configFileName);
				}
				New();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void LoadMI_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (IsUnsave && MessageBox.Show("Do you want to save configuration?", Title, 
					MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				{
					Save(_configFileName);
				}
				OpenFileDialog dlg = new OpenFileDialog();
				dlg.Filter = "BraleLin config|*.SLSportTitleCfg";
				if (!string.IsNullOrEmpty(_configFileName))
				{
					// Separators are normalized so the file dialog accepts the stored path, and
					// the dialog opens in the project's folder.
					dlg.FileName = _configFileName.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
					dlg.InitialDirectory = Path.GetFullPath(Path.GetDirectoryName(_configFileName));
				}
				var dlgRes = dlg.ShowDialog();
				if (dlgRes.HasValue && dlgRes.Value)
				{
					// The new path is stored before Load so that plug-ins resolve relative files
					// against the new project folder.
					SetConfigFileName(dlg.FileName);
					Load(_configFileName);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void SaveMI_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Without a file name, Save behaves as Save As.
				if (string.IsNullOrEmpty(_configFileName))
				{
					saveAsMI_Click(sender, e);
				}
				else
				{
					Save(_configFileName);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void saveAsMI_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				SaveFileDialog dlg = new SaveFileDialog();
				dlg.Filter = "BraleLin config|*.SLSportTitleCfg";
				if (!string.IsNullOrEmpty(_configFileName))
				{
					dlg.FileName = _configFileName.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
					dlg.InitialDirectory = Path.GetFullPath(Path.GetDirectoryName(_configFileName));
				}
				var dlgRes = dlg.ShowDialog();
				// Only a confirmed dialog changes the project path and writes the file.
				if (dlgRes.HasValue && dlgRes.Value)
				{
					SetConfigFileName(dlg.FileName);
					Save(_configFileName);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				var cmdParam = Environment.GetCommandLineArgs();
				// A first command-line argument is used only if it is a rooted path whose
				// extension matches the project extension case-insensitively; otherwise the last
				// file name is read from the current user's registry in the 32-bit view.
				if (cmdParam.Length > 1 && Path.IsPathRooted(cmdParam[1]) && 
					string.Compare(Path.GetExtension(cmdParam[1]), ".SLSportTitleCfg", true) == 0)
				{
					SetConfigFileName(cmdParam[1]); // first parameter - file name
				}
				else
				{
					try
					{
						using (RegistryKey hkcu = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
						{
							if (hkcu != null)
							{
								using (RegistryKey subKey = hkcu.OpenSubKey(Properties.Resources.Path_Reg_ApplSettings))
								{
									if (subKey != null)
									{
										SetConfigFileName(subKey.GetValue("FileName", string.Empty).ToString());
									}
								}
							}
						}

					}
					catch
					{

					}
				}

				try
				{
					using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
					{
						if (key != null)
						{
							using (RegistryKey subKey = key.OpenSubKey(Properties.Resources.Path_Reg_ApplSettings))
							{
								if (subKey != null)
								{
									int width = 0;
									// Width and height default to 300 when the value is missing or
									// not an integer.
									if (int.TryParse(subKey.GetValue("Width", "300").ToString(), out width) == false)
									{
										width = 300;
									}
									Width = width;

									int height = 0;
									if (int.TryParse(subKey.GetValue("Height", "300").ToString(), out height) == false)
									{
										height = 300;
									}
									Height = height;
								}
							}
						}
					}
				}
				catch
				{
				}

				// Title targets are initialized before any project loads or starts.
				TitleTargetHelper.Instance.InitializeTitleTargets();
				if (!string.IsNullOrEmpty(_configFileName))
				{
					Load(_configFileName);
					// A project whose options ask for it starts running right after loading.
					if (_options.IsRunOnLoad)
					{
						Start();
					}
				}
				else
				{
					New();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				// Playback is stopped before the save prompt; the prompt appears only when the
				// project has a file name and unsaved changes.
				Stop();
				ResetCanvasesStates();
				if (!string.IsNullOrEmpty(_configFileName) && IsUnsave)
				{
					if (MessageBox.Show("Do you want to save configuration?", Title,
						MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					{
						Save(_configFileName);
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
			// Window size and the current file name are written in a separate try, so they are
			// stored even if stopping or saving failed.
			try
			{
				using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
				{
					if (key != null)
					{
						using (RegistryKey subKey = key.CreateSubKey(Properties.Resources.Path_Reg_ApplSettings))
						{
							if (subKey != null)
							{
								subKey.SetValue("Width", (int)Width);
								subKey.SetValue("Height", (int)Height);
								subKey.SetValue("FileName", _configFileName);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void ExitMI_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Stop runs here and again in Window_Closing when Close raises it.
				Stop();
				Dispose();
				Close();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void optionsMI_Click(object sender, RoutedEventArgs e)
		{
			if (_options == null)
			{
				return;
			}
			try
			{
				// The dialog edits a clone, so cancelling keeps the current options; on OK the
				// affinity and error-window visibility are applied at once.
				OptionsDialog dlg = new OptionsDialog(_options.Clone() as Options);
				dlg.Owner = this;
				var dlgRes = dlg.ShowDialog();
				if (dlgRes.HasValue && dlgRes.Value)
				{
					_options = dlg.Options;
					try
					{
						Process.GetCurrentProcess().ProcessorAffinity = (IntPtr)_options.Affinity;
					}
					catch
					{
					}
					absentElementCtrl.Visibility = _options.IsShowErrorWindow ? Visibility.Visible : Visibility.Collapsed;
					IsUnsave = true;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Public method for testing purposes
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public bool OnKeyDownInternal(Key key)
		{
			bool processed = false;
			// Builds the shortcut from the pressed key and the modifiers held at that moment.
			ShortCutKey shortCut = new ShortCutKey(key, Keyboard.Modifiers);
			foreach (KeyValuePair<ButtonInfo, TitlePluginRegion> kvp in _buttons)
			{
				var bI = kvp.Key;
				// The first grid button with this shortcut is toggled while running and returns
				// true even when not running, so canvases and special actions do not see the key.
				if (bI.ShortCut != null && bI.ShortCut == shortCut)
				{
					if (IsRun)
					{
						ButtonClick(bI);
					}
					return true;
				}
				// Plug-ins of buttons visited before a match also receive the shortcut; plug-ins
				// after the matching button do not.
				if (bI.TitlePlugin != null)
				{
					var shortCutPlugin = bI.TitlePlugin as ITitlePluginWithShortCut;
					shortCutPlugin?.ProcessShortCut(shortCut);
				}
			}

			foreach (var canvas in _canvases)
			{
				if (canvas.TitlePlugin != null)
				{
					var shortCutPlugin = canvas.TitlePlugin as ITitlePluginWithShortCut;
					shortCutPlugin?.ProcessShortCut(shortCut);
				}
			}

			// Special actions are checked last; true is returned only if one of the three known
			// actions matched.
			foreach (var spec in _specButtons)
			{
				if (spec.ShortCut == shortCut)
				{
					if (string.Compare(spec.Name, "Abort all", true) == 0)
					{
						AbortAll();
						processed = true;
					}
					else if (string.Compare(spec.Name, "Stop all", true) == 0)
					{
						StopAll();
						processed = true;
					}
					else if (string.Compare(spec.Name, "Take", true) == 0)
					{
						Take();
						processed = true;
					}
				}
			}

			return processed;
		}

		private void btnTurnOnOffShortcuts_Click(object sender, RoutedEventArgs e)
		{

		}
		private void abortAllMI_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				AbortAll();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void stopAllMI_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				StopAll();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Preview placement is stored on the preview control's grid attached properties, which
		/// Save writes and Load restores.
		/// </summary>
		private void configurePreviewMI_Click(object sender, RoutedEventArgs e)
		{
			PreviewOptionsDialog dlg = new PreviewOptionsDialog();
			dlg.Owner = this;
			dlg.Column = Grid.GetColumn(_previewCtrl);
			dlg.ColumnSpan = Grid.GetColumnSpan(_previewCtrl);
			dlg.Row = Grid.GetRow(_previewCtrl);
			dlg.RowSpan = Grid.GetRowSpan(_previewCtrl);
			dlg.ShowPreview = _bShowPreview;
			dlg.ColumnCount = _gridColumnCount;
			dlg.RowCount = _gridRowCount;
			var dlgRes = dlg.ShowDialog();
			if (dlgRes.HasValue && dlgRes.Value)
			{
				Grid.SetColumn(_previewCtrl, dlg.Column);
				Grid.SetColumnSpan(_previewCtrl, dlg.ColumnSpan);
				Grid.SetRow(_previewCtrl, dlg.Row);
				Grid.SetRowSpan(_previewCtrl, dlg.RowSpan);
				_bShowPreview = dlg.ShowPreview;
				// Applies the choice at once by adding the preview to the grid or removing it.
				if (_bShowPreview)
				{
					AddPreviewToGrid();
				}
				else
				{
					RemovePreviewFromGrid();
				}
			}
		}

		private void takeMI_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Releases the pending preview, as the Take shortcut and GPI input do.
				Take();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void updateDataMI_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Refreshes every canvas on demand.
				UpdateData();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			// Only the keyboard handler is released, which unregisters any global hot keys it
			// holds.
			if (_keyboardHandler != null)
			{
				_keyboardHandler.Dispose();
			}
		}

		#endregion
	}
}
