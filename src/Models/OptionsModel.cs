/*
 * Holds the application's option settings as registered Catel properties, each with a default, and
 * round-trips them through XML. Save creates an Options element and lets the board model write its
 * own content into it. It then stores every other setting as a string attribute and appends the
 * element to the given parent. Load finds that child under the same parent, hands it to the board
 * model first, then parses the attributes back. Clone builds a separate instance with its own
 * board model, so edits to the copy don't reach the original.
 */
using System;
using Catel.Data;
using System.Windows.Media;
using System.Xml;
using Catel;

namespace BraleLin.Models
{
    internal class OptionsModel : ModelBase, ICloneable
    {
        #region Public Properties

        /// <summary>
        /// Board settings are not attributes; Save and Load pass the Options element to the board
        /// model's own Save and Load.
        /// </summary>
        public SLBoardModel BoardModel
        {
            get { return GetValue<SLBoardModel>(BoardModelProperty); }
            set { SetValue(BoardModelProperty, value); }
        }

        public Color RunningStateColor
        {
            get { return GetValue<Color>(RunningStateColorProperty); }
            set { SetValue(RunningStateColorProperty, value); }
        }

        public Color RunningStateForeColor
        {
            get { return GetValue<Color>(RunningStateForeColorProperty); }
            set { SetValue(RunningStateForeColorProperty, value); }
        }

        public Color RunStateColor
        {
            get { return GetValue<Color>(RunStateColorProperty); }
            set { SetValue(RunStateColorProperty, value); }
        }

        public Color RunStateForeColor
        {
            get { return GetValue<Color>(RunStateForeColorProperty); }
            set { SetValue(RunStateForeColorProperty, value); }
        }

        public Color StoppingStateColor
        {
            get { return GetValue<Color>(StoppingStateColorProperty); }
            set { SetValue(StoppingStateColorProperty, value); }
        }

        public Color StoppingStateForeColor
        {
            get { return GetValue<Color>(StoppingStateForeColorProperty); }
            set { SetValue(StoppingStateForeColorProperty, value); }
        }


        /// <summary>
        /// Registered without a default, so a new instance starts at false. Load also stores false
        /// when the attribute is missing or not a valid boolean, because TryParse clears its out
        /// value on failure.
        /// </summary>
        public bool IsRunOnLoad
        {
            get { return GetValue<bool>(IsRunOnLoadProperty); }
            set { SetValue(IsRunOnLoadProperty, value); }
        }


        public bool IsShowErrorWindow
        {
            get { return GetValue<bool>(IsShowErrorWindowProperty); }
            set { SetValue(IsShowErrorWindowProperty, value); }
        }

        /// <summary>
        /// Starts at false on a new instance, yet Load treats a missing or invalid attribute as
        /// true.
        /// </summary>
        public bool UseGlobalShortcuts
        {
            get { return GetValue<bool>(UseGlobalShortcutsProperty); }
            set { SetValue(UseGlobalShortcutsProperty, value); }
        }

        /// <summary>
        /// Affinity, FifoSize and AbortFadeTimeout fall back to their registered defaults (1, 10
        /// and 10) in Load as well, not to zero.
        /// </summary>
        public int Affinity
        {
            get { return GetValue<int>(AffinityProperty); }
            set { SetValue(AffinityProperty, value); }
        }

        public int FifoSize
        {
            get { return GetValue<int>(FifoSizeProperty); }
            set { SetValue(FifoSizeProperty, value); }
        }

        public int AbortFadeTimeout
        {
            get { return GetValue<int>(AbortFadeTimeoutProperty); }
            set { SetValue(AbortFadeTimeoutProperty, value); }
        }

        #endregion

        #region Constants

        /// <summary>
        /// Names of the XML attributes that Save writes and Load reads. Renaming one makes an
        /// existing options file lose that setting, and Load then applies its fallback.
        /// </summary>
        private static readonly string s_running = "RunningStateColor";
        private static readonly string s_runningFore = "RunningStateForeColor";
        private static readonly string s_run = "RunStateColor";
        private static readonly string s_runFore = "RunStateForeColor";
        private static readonly string s_stopping = "StoppingStateColor";
        private static readonly string s_stoppingFore = "StoppingStateForeColor";
        private static readonly string s_isRunOnLoad = "IsRunOnLoad";
        private static readonly string s_isShowErrorWindow = "IsShowErrorWindow";
        private static readonly string s_affinity = "Affinity";
        private static readonly string s_fifoSize = "FifoSize";
        private static readonly string s_abortFadeTimeout = "AbortFadeTimeout";
        private static readonly string s_useGlobalShortcuts = "UseGlobalShortcuts";
        /// <summary>
        /// Name of the child element holding all options. Load looks it up as a direct child of the
        /// element it is given, so Save and Load must be given the same parent.
        /// </summary>
        private static readonly string s_options = "Options";

        /// <summary>
        /// Registered defaults for the six state colours, given as alpha, red, green and blue. Each
        /// has alpha 255, so all are fully opaque.
        /// </summary>
        private static readonly Color s_runningStateColorDefault = Color.FromArgb(255, 255, 0, 0);
        private static readonly Color s_runningStateForeColorDefault = Color.FromArgb(255, 0, 0, 0);
        private static readonly Color s_runStateColorDefault = Color.FromArgb(255, 0, 0, 128);
        private static readonly Color s_runStateForeColorDefault = Color.FromArgb(255, 255, 255, 255);
        private static readonly Color s_stoppingStateColorDefault = Color.FromArgb(255, 0, 128, 0);
        private static readonly Color s_stoppingStateForeColorDefault = Color.FromArgb(255, 255, 255, 0);
        private static readonly int s_affinityDefault = 1;
        private static readonly int s_fifoSizeDefault = 10;
        private static readonly int s_abortFadeTimeoutDefault = 10;

        #endregion

        #region Property Data

        public static readonly PropertyData BoardModelProperty = RegisterProperty<SLBoardModel>("BoardModel",
            typeof(SLBoardModel), new SLBoardModel());

        public static readonly PropertyData RunningStateColorProperty = RegisterProperty<Color>("RunningStateColor",
            typeof(Color), s_runningStateColorDefault);

        public static readonly PropertyData RunningStateForeColorProperty =
            RegisterProperty<Color>("RunningStateForeColor", typeof(Color), s_runningStateForeColorDefault);

        public static readonly PropertyData RunStateColorProperty = RegisterProperty<Color>("RunStateColor",
            typeof(Color), s_runStateColorDefault);

        public static readonly PropertyData RunStateForeColorProperty = RegisterProperty<Color>("RunStateForeColor",
            typeof(Color), s_runStateForeColorDefault);

        public static readonly PropertyData StoppingStateColorProperty = RegisterProperty<Color>("StoppingStateColor",
            typeof(Color), s_stoppingStateColorDefault);

        public static readonly PropertyData StoppingStateForeColorProperty = RegisterProperty<Color>(
            "StoppingStateForeColor", typeof(Color), s_stoppingStateForeColorDefault);

        /// <summary>
        /// The three boolean options get no registered default and so start as false.
        /// </summary>
        public static readonly PropertyData IsRunOnLoadProperty = RegisterProperty("IsRunOnLoad", typeof(bool));

        public static readonly PropertyData IsShowErrorWindowProperty =
            RegisterProperty("IsShowErrorWindow", typeof(bool));

        public static readonly PropertyData UseGlobalShortcutsProperty =
            RegisterProperty("UseGlobalShortcuts", typeof(bool));

        public static readonly PropertyData AffinityProperty = RegisterProperty<int>("Affinity", typeof(int),
            s_affinityDefault);

        public static readonly PropertyData FifoSizeProperty = RegisterProperty<int>("FifoSize", typeof(int), s_fifoSizeDefault);

        public static readonly PropertyData AbortFadeTimeoutProperty = RegisterProperty<int>("AbortFadeTimeout", typeof(int),
            s_abortFadeTimeoutDefault);

        #endregion

        #region Public Methods

        public OptionsModel()
        {
            // The registered default is one instance for all options objects; each gets its own.
            BoardModel = new SLBoardModel();
        }

        /// <summary>
        /// Writes the board model's content first, then the attributes, and appends the finished
        /// element last. A colour is stored as Color.ToString text, e.g. the run default
        /// FromArgb(255, 0, 0, 128) becomes #FF000080, which ColorConverter parses back in Load.
        /// Booleans become True or False, and integers become their decimal text. Calling Save
        /// twice on one parent appends two Options elements, and Load reads only the first.
        /// </summary>
        public void Save(XmlElement parentElement)
        {
            // Throws for a null parent before any element is created.
            Argument.IsNotNull("parentElement", parentElement);

            var optionsElement = parentElement.OwnerDocument.CreateElement(s_options);
            if (optionsElement == null)
                return;

            // Save elements
            BoardModel.Save(optionsElement);

            // Save attributes
            optionsElement.SetAttribute(s_running, RunningStateColor.ToString());
            optionsElement.SetAttribute(s_runningFore, RunningStateForeColor.ToString());
            optionsElement.SetAttribute(s_run, RunStateColor.ToString());
            optionsElement.SetAttribute(s_runFore, RunStateForeColor.ToString());
            optionsElement.SetAttribute(s_stopping, StoppingStateColor.ToString());
            optionsElement.SetAttribute(s_stoppingFore, StoppingStateForeColor.ToString());
            optionsElement.SetAttribute(s_isRunOnLoad, IsRunOnLoad.ToString());
            optionsElement.SetAttribute(s_isShowErrorWindow, IsShowErrorWindow.ToString());
            optionsElement.SetAttribute(s_affinity, Affinity.ToString());
            optionsElement.SetAttribute(s_fifoSize, FifoSize.ToString());
            optionsElement.SetAttribute(s_abortFadeTimeout, AbortFadeTimeout.ToString());
            optionsElement.SetAttribute(s_useGlobalShortcuts, UseGlobalShortcuts.ToString());

            // The parent gains the element only after all attributes are set, so an exception from
            // the board model's Save leaves the parent unchanged.
            parentElement.AppendChild(optionsElement);
        }

        /// <summary>
        /// Returns without change when the parent has no Options child. The board model loads
        /// before the try block, so its exceptions reach the caller, while any exception while
        /// reading attributes is swallowed.
        /// </summary>
        public void Load(XmlElement parentElement)
        {
            Argument.IsNotNull("parentElement", parentElement);

            var optionsElement = parentElement.SelectSingleNode(s_options) as XmlElement;
            if (optionsElement == null)
                return;

            // Load elements
            BoardModel.Load(optionsElement);

            // Load attributes
            try
            {
                // Colours are assigned one at a time inside the try. If a colour attribute is
                // missing (an empty string) or malformed, the conversion throws, and every later
                // assignment, the booleans and integers included, is skipped and keeps its earlier
                // value. Example: a bad RunStateColor leaves RunStateColor, both stopping colours
                // and all later settings unchanged, while the two running colours already hold
                // their new values.
                RunningStateColor =
                    (Color)ColorConverter.ConvertFromString(optionsElement.GetAttribute(s_running));
                RunningStateForeColor =
                    (Color)ColorConverter.ConvertFromString(optionsElement.GetAttribute(s_runningFore));
                RunStateColor =
                    (Color)ColorConverter.ConvertFromString(optionsElement.GetAttribute(s_run));
                RunStateForeColor =
                    (Color)ColorConverter.ConvertFromString(optionsElement.GetAttribute(s_runFore));
                StoppingStateColor =
                    (Color)ColorConverter.ConvertFromString(optionsElement.GetAttribute(s_stopping));
                StoppingStateForeColor =
                    (Color)ColorConverter.ConvertFromString(optionsElement.GetAttribute(s_stoppingFore));

                bool tempBool;
                // The TryParse result is ignored, so an absent or invalid value stores false.
                bool.TryParse(optionsElement.GetAttribute(s_isRunOnLoad), out tempBool);
                IsRunOnLoad = tempBool;

                bool.TryParse(optionsElement.GetAttribute(s_isShowErrorWindow), out tempBool);
                IsShowErrorWindow = tempBool;

                int tempInt;
                // An empty or non-numeric attribute gives the default instead of zero, e.g.
                // FifoSize="" loads as 10.
                if (!int.TryParse(optionsElement.GetAttribute(s_affinity), out tempInt))
                    tempInt = s_affinityDefault;
                Affinity = tempInt;

                if (!int.TryParse(optionsElement.GetAttribute(s_fifoSize), out tempInt))
                    tempInt = s_fifoSizeDefault;
                FifoSize = tempInt;

                if (!int.TryParse(optionsElement.GetAttribute(s_abortFadeTimeout), out tempInt))
                    tempInt = s_abortFadeTimeoutDefault;
                AbortFadeTimeout = tempInt;

                // Unlike the other two booleans, a missing or invalid value here becomes true
                // rather than false.
                if (!bool.TryParse(optionsElement.GetAttribute(s_useGlobalShortcuts), out tempBool))
                {
                    tempBool = true;
                }
                UseGlobalShortcuts = tempBool;
            }
            catch
            {
            }
        }

        #endregion

        #region ICloneable

        /// <summary>
        /// Copies each of the twelve plain settings by assignment. The board is rebuilt from only
        /// its BoardType and TitleTargetName, so the clone gets its own board object and changing
        /// it does not touch this instance.
        /// </summary>
        public object Clone()
        {
            return new OptionsModel
            {
                BoardModel = new SLBoardModel { BoardType = BoardModel.BoardType, TitleTargetName = BoardModel.TitleTargetName },
                RunningStateColor = RunningStateColor,
                RunningStateForeColor = RunningStateForeColor,
                RunStateColor = RunStateColor,
                RunStateForeColor = RunStateForeColor,
                StoppingStateColor = StoppingStateColor,
                StoppingStateForeColor = StoppingStateForeColor,
                IsRunOnLoad = IsRunOnLoad,
                IsShowErrorWindow = IsShowErrorWindow,
                Affinity = Affinity,
                FifoSize = FifoSize,
                AbortFadeTimeout = AbortFadeTimeout,
                UseGlobalShortcuts = UseGlobalShortcuts
            };
        }

        #endregion
    }
}
