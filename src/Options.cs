/*
 * Holds the plug-in's settings: six colours for the background and text of the running, run and
 * stopping states, plus board type, board target and number, start-up flags, shortcut use,
 * processor affinity, FIFO size and abort fade timeout. Each colour is kept both as a Color and in
 * a SolidColorBrush that its setter updates, so a control already holding the brush follows later
 * changes. save writes every setting as a string attribute on one XmlElement, and load reads the
 * same attribute names back, falling back per field when a value is missing or cannot be parsed.
 * Clone builds a fresh instance with its own brushes and board-type table.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Xml;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace BraleLin
{
    public class Options : System.Windows.DependencyObject, System.ICloneable
    {
        /// <summary>
        /// Attribute names shared by save and load; renaming one makes settings saved before the
        /// rename load as missing, so that field falls back to its default.
        /// </summary>
        private static readonly string s_xmlFieldRunning = "RunningStateColor";
        private static readonly string s_xmlFieldRunningFore = "RunningStateForeColor";
        private static readonly string s_xmlFieldRun = "RunStateColor";
        private static readonly string s_xmlFieldRunFore = "RunStateForeColor";
        private static readonly string s_xmlFieldStopping = "StoppingStateColor";
        private static readonly string s_xmlFieldStoppingFore = "StoppingStateForeColor";

        private static readonly string s_xmlFieldIsRunOnLoad = "IsRunOnLoad";
        private static readonly string s_xmlFieldIsShowErrorWindow = "IsShowErrorWindow";
        private static readonly string s_xmlFieldBoardNum = "BoardNum";
        private static readonly string s_xmlFieldIsNoBoard = "IsNoBoard";

        private static readonly string s_xmlFieldAffinity = "Affinity";
        private static readonly string s_xmlFieldBoardType = "BoardType";
        private static readonly string s_xmlFieldFifoSize = "FifoSize";
        private static readonly string s_xmlFieldAbortFadeTimeout = "AbortFadeTimeout";

        private static readonly string s_xmlFieldTitleTargetName = "TitleTargetName";
        private static readonly string s_xmlFieldUseGlobalShortcuts = "UseGlobalShortcuts";

        /// <summary>
        /// Keys of BoardTypes and the names the dialog compares against to pick a TitleTargetHelper
        /// manager, so they must match in both places.
        /// </summary>
        public static readonly string FDExtName = @"FDExt";
        public static readonly string VideoprocessorName = @"Videoprocessor";
        public static readonly string DVM6Name = @"DVM6";
        /// <summary>
        /// Filled once in the constructor with the three names above; a second Add of the same key
        /// would throw, so entries are not added again anywhere.
        /// </summary>
        private readonly Dictionary<string, Guid> _boardTypes = new Dictionary<string, Guid>();
        public Dictionary<string, Guid> BoardTypes { get { return _boardTypes; } }

        /// <summary>
        /// Each state colour has a matching brush created once and never replaced; only its Color
        /// changes, so a button given the brush repaints when the colour is set later.
        /// </summary>
        private Color m_runningStateColor = Color.FromArgb(255, 255, 0, 0);
        private readonly SolidColorBrush m_runningStateBrush = new SolidColorBrush();

        private Color m_runningStateForeColor = Color.FromArgb(255, 0, 0, 0);
        private SolidColorBrush m_runningStateForeBrush = new SolidColorBrush();

        /// <summary>
        /// The setter keeps the Color field and the brush in step; writing the field directly would
        /// leave the brush showing the old colour.
        /// </summary>
        public Color RunningStateColor
        {
            get { return m_runningStateColor; }
            set {
                m_runningStateColor = value;
                m_runningStateBrush.Color = m_runningStateColor;
            }
        }

        /// <summary>
        /// Returns the shared brush instance itself, not a copy, so anything holding it sees every
        /// later colour change.
        /// </summary>
        public SolidColorBrush RunningStateBrush { get { return m_runningStateBrush; } }

        public Color RunningStateForeColor
        {
            get { return m_runningStateForeColor; }
            set
            {
                m_runningStateForeColor = value;
                m_runningStateForeBrush.Color = m_runningStateForeColor;
            }
        }

        public SolidColorBrush RunningStateForeBrush { get { return m_runningStateForeBrush; } }
       

        private Color m_runStateColor = Color.FromArgb(255, 0, 0, 128);
        private readonly SolidColorBrush m_runStateBrush = new SolidColorBrush();

        private Color m_runStateForeColor = Color.FromArgb(255, 0, 0, 0);
        private readonly SolidColorBrush m_runStateForeBrush = new SolidColorBrush();

        public Color RunStateColor
        {
            get { return m_runStateColor; }
            set
            {
                m_runStateColor = value;
                m_runStateBrush.Color = m_runStateColor;
            }
        }

        public SolidColorBrush RunStateBrush { get { return m_runStateBrush; } }

        public Color RunStateForeColor
        {
            get { return m_runStateForeColor; }
            set
            {
                m_runStateForeColor = value;
                m_runStateForeBrush.Color = m_runStateForeColor;
            }
        }

        public SolidColorBrush RunStateForeBrush { get { return m_runStateForeBrush; } }

        private Color m_stoppingStateColor = Color.FromArgb(255, 0, 128, 0);
        private readonly SolidColorBrush m_stoppingBrush = new SolidColorBrush();

        private Color m_stoppingStateForeColor = Color.FromArgb(255, 0, 0, 0);
        private readonly SolidColorBrush m_stoppingForeBrush = new SolidColorBrush();

        public Color StoppingStateColor
        {
            get { return m_stoppingStateColor; }
            set
            {
                m_stoppingStateColor = value;
                m_stoppingBrush.Color = m_stoppingStateColor;
            }
        }

        public SolidColorBrush StoppingStateBrush { get { return m_stoppingBrush; } }

        public Color StoppingStateForeColor
        {
            get { return m_stoppingStateForeColor; }
            set
            {
                m_stoppingStateForeColor = value;
                m_stoppingForeBrush.Color = m_stoppingStateForeColor;
            }
        }

        public SolidColorBrush StoppingStateForeBrush { get { return m_stoppingForeBrush; } }




        /// <summary>
        /// A dependency property, read and written through GetValue and SetValue; its metadata
        /// default "FD300" is also what load falls back to. That default is not a key of
        /// BoardTypes, and the dialog selects its first listed type when the stored name is not in
        /// its list.
        /// </summary>
        public static readonly DependencyProperty BoardTypeProperty = DependencyProperty.Register("BoardType", typeof(string), typeof(Options),
                new PropertyMetadata("FD300"));

        public string BoardType
        {
            get { return (string)GetValue(BoardTypeProperty); }
            set { SetValue(BoardTypeProperty, value); }
        }


        public static readonly DependencyProperty IsRunOnLoadProperty = DependencyProperty.Register("IsRunOnLoad", typeof(bool), typeof(Options),
          new PropertyMetadata(false));

        public bool IsRunOnLoad
        {
            get { return (bool)GetValue(IsRunOnLoadProperty); }
            set { SetValue(IsRunOnLoadProperty, value); }
        }


        public static readonly DependencyProperty IsShowErrorWindowProperty = DependencyProperty.Register("IsShowErrorWindow", typeof(bool), typeof(Options),
         new PropertyMetadata(false));

        public bool IsShowErrorWindow
        {
            get { return (bool)GetValue(IsShowErrorWindowProperty); }
            set { SetValue(IsShowErrorWindowProperty, value); }
        }

        public static readonly DependencyProperty BoardNumProperty = DependencyProperty.Register("BoardNum", typeof(int), typeof(Options),
         new PropertyMetadata(0));

        public int BoardNum
        {
            get { return (int)GetValue(BoardNumProperty); }
            set { SetValue(BoardNumProperty, value); }
        }

        public static readonly DependencyProperty IsNoBoardProperty = DependencyProperty.Register("IsNoBoard", typeof(bool), typeof(Options),
         new PropertyMetadata(false));

        public bool IsNoBoard
        {
            get { return (bool)GetValue(IsNoBoardProperty); }
            set { SetValue(IsNoBoardProperty, value); }
        }

        public static readonly DependencyProperty TitleTargetNameProperty = DependencyProperty.Register("TitleTargetName", typeof(string), typeof(Options),
               new PropertyMetadata(string.Empty));

        public string TitleTargetName
        {
            get { return (string)GetValue(TitleTargetNameProperty); }
            set { SetValue(TitleTargetNameProperty, value); }
        }

        /// <summary>
        /// Defaults to true, unlike the other flags; load keeps this default when the attribute is
        /// missing or unparseable.
        /// </summary>
        public static readonly DependencyProperty UseGlobalShortcutsProperty = DependencyProperty.Register("UseGlobalShortcuts", typeof(bool), typeof(Options),
               new PropertyMetadata(true));

        public bool UseGlobalShortcuts
        {
            get { return (bool)GetValue(UseGlobalShortcutsProperty); }
            set { SetValue(UseGlobalShortcutsProperty, value); }
        }
        /// <summary>
        /// Affinity, FifoSize and AbortFadeTimeout are plain fields rather than dependency
        /// properties, so setting them raises no change notification; the dialog copies FifoSize
        /// and AbortFadeTimeout into its text boxes itself.
        /// </summary>
        private int m_affinity = 1;
        public int Affinity
        {
            get { return m_affinity; }
            set
            {
                m_affinity = value;
            }
        }

        private int _fifoSize = 10;

        public int FifoSize
        {
            get { return _fifoSize; }
            set { _fifoSize = value; }
        }

        private int _abortFadeTimeout = 10;
        public int AbortFadeTimeout
        {
            get { return _abortFadeTimeout; }
            set { _abortFadeTimeout = value; }
        }

        /// <summary>
        /// The brushes start with no colour set, so the constructor copies each field default into
        /// its brush; without this, buttons would show the brush default until a setter ran.
        /// </summary>
        public Options()
        {
            m_runningStateBrush.Color = m_runningStateColor;
            m_runStateBrush.Color = m_runStateColor;
            m_stoppingBrush.Color = m_stoppingStateColor;
            m_runningStateForeBrush.Color = m_runningStateForeColor;
            m_runStateForeBrush.Color = m_runStateForeColor;
            m_stoppingForeBrush.Color = m_stoppingStateForeColor;
            // Each board type name is paired with a fixed Guid parsed from the hexadecimal
            // initializer form.
            _boardTypes.Add(FDExtName, new Guid(@"{ 0xBAFE501E, 0x4874, 0x4EF9, { 0x8E, 0xF3, 0x22, 0xD8, 0xF3, 0x97, 0xDC, 0x82 }}"));
            _boardTypes.Add(DVM6Name, new Guid(@"{0xCA5260BE, 0x10C2, 0x438A, { 0xB5, 0xA5, 0x94, 0x23, 0x7C, 0x05, 0x83, 0x17 }}"));
            _boardTypes.Add(VideoprocessorName, new Guid(@"{0x73DA552F, 0x4946, 0x4670, { 0x84, 0x84, 0x95, 0x8F, 0x97, 0xA2, 0x23, 0xF2 }}"));
        }

        /// <summary>
        /// Writes every setting as a string attribute; a null element is ignored. Colours use
        /// Color.ToString, so the default running colour (255, 255, 0, 0) is written as
        /// "#FFFF0000", which ColorConverter parses back in load. Booleans are written as "True" or
        /// "False", which bool.TryParse accepts.
        /// </summary>
        public  void save(XmlElement element)
        {
            if (element != null)
            {
                element.SetAttribute(s_xmlFieldRunning, RunningStateColor.ToString());
                element.SetAttribute(s_xmlFieldRunningFore, RunningStateForeColor.ToString());
                element.SetAttribute(s_xmlFieldRun, RunStateColor.ToString());
                element.SetAttribute(s_xmlFieldRunFore, RunStateForeColor.ToString());
                element.SetAttribute(s_xmlFieldStopping, StoppingStateColor.ToString());
                element.SetAttribute(s_xmlFieldStoppingFore, StoppingStateForeColor.ToString());
                element.SetAttribute(s_xmlFieldIsRunOnLoad, IsRunOnLoad.ToString());
                element.SetAttribute(s_xmlFieldIsShowErrorWindow, IsShowErrorWindow.ToString());
                element.SetAttribute(s_xmlFieldBoardNum, BoardNum.ToString());
                element.SetAttribute(s_xmlFieldIsNoBoard, IsNoBoard.ToString());
                element.SetAttribute(s_xmlFieldAffinity, Affinity.ToString());
                element.SetAttribute(s_xmlFieldBoardType, BoardType.ToString());
                element.SetAttribute(s_xmlFieldFifoSize, FifoSize.ToString());
                element.SetAttribute(s_xmlFieldAbortFadeTimeout, AbortFadeTimeout.ToString());
                element.SetAttribute(s_xmlFieldTitleTargetName, TitleTargetName.ToString());
                element.SetAttribute(s_xmlFieldUseGlobalShortcuts, UseGlobalShortcuts.ToString());
            }
        }

        /// <summary>
        /// Reads the attributes written by save; a null element changes nothing.
        /// XmlElement.GetAttribute returns an empty string for a missing attribute, so each field
        /// below handles empty input.
        /// </summary>
        public void load(XmlElement element)
        {
            if (element != null)
            {
                // If any step throws, the empty catch ends loading there: properties already
                // assigned keep their new values and the rest keep what they had before.
                try
                {
                    // The colours are converted first, so an attribute ColorConverter cannot
                    // convert throws here and stops every later setting from being loaded.
                    RunningStateColor = (Color)ColorConverter.ConvertFromString(element.GetAttribute(s_xmlFieldRunning));
                    RunningStateForeColor = (Color)ColorConverter.ConvertFromString(element.GetAttribute(s_xmlFieldRunningFore));
                    RunStateColor = (Color) ColorConverter.ConvertFromString(element.GetAttribute(s_xmlFieldRun));
                  
                    RunStateForeColor = (Color)ColorConverter.ConvertFromString(element.GetAttribute(s_xmlFieldRunFore));
                    StoppingStateColor = (Color)ColorConverter.ConvertFromString(element.GetAttribute(s_xmlFieldStopping));
                    StoppingStateForeColor = (Color)ColorConverter.ConvertFromString(element.GetAttribute(s_xmlFieldStoppingFore));

                    // bool.TryParse sets its out value to false on failure, so a missing or
                    // malformed flag loads as false.
                    bool parsedValueBool;
                    bool.TryParse(element.GetAttribute(s_xmlFieldIsRunOnLoad), out parsedValueBool);
                    IsRunOnLoad = parsedValueBool;

                    bool.TryParse(element.GetAttribute(s_xmlFieldIsShowErrorWindow), out parsedValueBool);
                    IsShowErrorWindow = parsedValueBool;

                    // int.TryParse sets its out value to 0 on failure, so a missing BoardNum loads
                    // as 0, its default; a missing Affinity, FifoSize or AbortFadeTimeout loads as
                    // the field's initial value of 1, 10 or 10.
                    int parsedValueInt = 0;
                    int.TryParse(element.GetAttribute(s_xmlFieldBoardNum), out parsedValueInt);
                    BoardNum = parsedValueInt;

                    bool.TryParse(element.GetAttribute(s_xmlFieldIsNoBoard), out parsedValueBool);
                    IsNoBoard = parsedValueBool;

                    if (!int.TryParse(element.GetAttribute(s_xmlFieldAffinity), out parsedValueInt))
                        parsedValueInt = 1;
                    Affinity = parsedValueInt;

                    // An empty or missing BoardType is replaced by the metadata default, so
                    // BoardType is never left empty after load.
                    BoardType = element.GetAttribute(s_xmlFieldBoardType);
                    if (string.IsNullOrEmpty(BoardType))
                    {
                        BoardType = BoardTypeProperty.DefaultMetadata.DefaultValue.ToString();
                    }

                    if (!int.TryParse(element.GetAttribute(s_xmlFieldFifoSize), out parsedValueInt))
                        parsedValueInt = 10;
                    FifoSize = parsedValueInt;

                    if (!int.TryParse(element.GetAttribute(s_xmlFieldAbortFadeTimeout), out parsedValueInt))
                        parsedValueInt = 10;
                    AbortFadeTimeout = parsedValueInt;

                    TitleTargetName = element.GetAttribute(s_xmlFieldTitleTargetName);

                    // Unlike the other flags, a missing or unparseable value here keeps the
                    // property's default of true instead of turning into false.
                    if (!bool.TryParse(element.GetAttribute(s_xmlFieldUseGlobalShortcuts), out parsedValueBool))
                    {
                        parsedValueBool = true; 
                    }
                    UseGlobalShortcuts = parsedValueBool;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Builds a new Options through its property setters, so the copy gets its own brushes
        /// coloured from these values and its own BoardTypes table from the constructor. Changes to
        /// the copy do not reach this instance or any control holding this instance's brushes.
        /// </summary>
        public object Clone()
        {
            return new Options()
            {
                RunningStateColor = this.RunningStateColor,
                RunningStateForeColor = this.RunningStateForeColor,
                RunStateColor = this.RunStateColor,
                RunStateForeColor = this.RunStateForeColor,
                StoppingStateColor = this.StoppingStateColor,
                StoppingStateForeColor = this.StoppingStateForeColor,
                IsRunOnLoad = this.IsRunOnLoad,
                IsShowErrorWindow = this.IsShowErrorWindow,
                BoardNum = this.BoardNum,
                IsNoBoard = this.IsNoBoard,
                Affinity = this.Affinity,
                BoardType = this.BoardType,
                FifoSize = this.FifoSize,
                AbortFadeTimeout = this.AbortFadeTimeout,
                TitleTargetName = this.TitleTargetName,
                UseGlobalShortcuts = this.UseGlobalShortcuts
            };
        }
    }
}
