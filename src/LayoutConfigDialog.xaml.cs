/*
 * Provides the WPF dialog for laying out title buttons and view canvases on a grid of ColumnsCount
 * columns by RowsCount rows, and for binding each button to a title plugin, a keyboard shortcut, a
 * GPI trigger and a processor count. The caller passes in a plugin manager and a GPI manager.
 * Window_Loaded fills the combo boxes and binds the list boxes to the button and canvas
 * collections. Every editing method acts on the current item of the default collection view for
 * those collections. Values typed into text boxes are range-checked, turned from 1-based text into
 * 0-based Grid attached properties, and written onto the current button or canvas. Apply commits
 * pending assignments and then button and canvas parameters, in that order, and sets Handled on
 * validation failure so the calling handler stops.
 */
namespace BraleLin
{
    #region Using Declarations

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using TitlePluginsInterfaces;
    using TitlePluginsInterfaces.Interfaces;

    #endregion

    /// <summary>
    ///   LayoutConfigDialog.xaml 的交互逻辑
    /// </summary>
    public partial class LayoutConfigDialog : Window
    {

        /// <summary>
        /// Key combinations that the shortcut box refuses: Delete, Ctrl+X, Ctrl+C, Ctrl+V and
        /// Ctrl+A. List.Contains matches entries through ShortCutKey's Equals, so a key built from
        /// a key press is refused only when Equals reports it equal to one of these.
        /// </summary>
        private readonly List<ShortCutKey> _notAssignableKeyLst = new List<ShortCutKey>();
        /// <summary>
        /// Descriptions of special buttons. The shortcut and GPI conflict checks read them, and
        /// btnConfigSpecBtns_Click replaces the list's contents in place when its child dialog is
        /// accepted.
        /// </summary>
        private readonly List<SpecialButtonDesc> _specButtons = new List<SpecialButtonDesc>();
        /// <summary>
        /// Canvases that host view plugins. The current item of this collection's default view is
        /// the canvas that the view text boxes and the view plugin combo edit.
        /// </summary>
        private readonly ObservableCollection<CanvasInfo> _canvasesColl = new ObservableCollection<CanvasInfo>();
        /// <summary>
        /// Title buttons being laid out. The current item of this collection's default view is the
        /// one button that SetButtonParameters, Assign, AssignGPI and the plugin handlers act on.
        /// Its order can be changed with btnUp and btnDown.
        /// </summary>
        private readonly ObservableCollection<ButtonInfo> _buttonsColl = new ObservableCollection<ButtonInfo>();
        /// <summary>
        /// Grid size and default processor count. The validators use the column and row counts as
        /// inclusive upper bounds. The defaults give a grid of 1 column by 3 rows and 1 processor.
        /// </summary>
        private int m_columnsCount = _cDefaultColumnCount;
        private int m_rowsCount = _cDefaultRowCount;
        private int m_processorsNum = _cDefaultProcessorsNum;
        private const int _cMaxRowColumnCount = 10;
        private const int _cDefaultColumnCount = 1;
        private const int _cDefaultRowCount = 3;
        private const int _cDefaultProcessorsNum = 1;

        /// <summary>
        /// Source of the title and view plugin lists and the factory for new plugin instances. The
        /// constructor stores it without checking for null.
        /// </summary>
        private TitlePluginManager _titlePluginMgr;
        /// <summary>
        /// GPI server used to list GPI names for the GPI combo and passed on to the special-button
        /// dialog. When it is null the GPI combo stays empty.
        /// </summary>
        private SLGPISERVERDLib.SLGPIMgr _gpiMgr;


        /// <summary>
        /// Only stores references and builds the blocked-key list. Combo boxes and list bindings
        /// are filled later, in Window_Loaded.
        /// </summary>
        public LayoutConfigDialog(TitlePluginManager mgr,SLGPISERVERDLib.SLGPIMgr gpiMgr)
        {
            this.InitializeComponent();

            this._notAssignableKeyLst.Add(new ShortCutKey(Key.Delete, ModifierKeys.None));
            this._notAssignableKeyLst.Add(new ShortCutKey(Key.X, ModifierKeys.Control));
            this._notAssignableKeyLst.Add(new ShortCutKey(Key.C, ModifierKeys.Control));
            this._notAssignableKeyLst.Add(new ShortCutKey(Key.V, ModifierKeys.Control));
            this._notAssignableKeyLst.Add(new ShortCutKey(Key.A, ModifierKeys.Control));

            _titlePluginMgr = mgr;
            _gpiMgr = gpiMgr;
            
        }

        #region Properties

        public List<ShortCutKey> NotAssignableKeyLst
        {
            get { return _notAssignableKeyLst; }
        }

        /// <summary>
        /// Returns the live list. Its contents change in place when the special-button dialog is
        /// accepted, so a reference held by a caller sees the new entries.
        /// </summary>
        public List<SpecialButtonDesc> SpecButtons
        {
            get { return _specButtons; }
        }

        public ObservableCollection<CanvasInfo> CanvasesColl
        {
            get { return _canvasesColl; }
        }

        public ObservableCollection<ButtonInfo> ButtonsColl
        {
            get { return _buttonsColl; }
        }

        /// <summary>
        /// The setter accepts any value without checks. Changing the count does not move buttons or
        /// canvases that are already placed; it only changes the bound that later validation checks
        /// against.
        /// </summary>
        public int ColumnsCount
        {
            get { return this.m_columnsCount; }
            set { this.m_columnsCount = value; }
        }

        public int RowsCount
        {
            get { return this.m_rowsCount; }
            set { this.m_rowsCount = value; }
        }

        public int ProcessorsNum
        {
            get { return this.m_processorsNum; }
            set { this.m_processorsNum = value; }
        }

        public TitlePluginManager TitlePluginMgr
        {
            get
            {
                return this._titlePluginMgr;
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>Validates the text box.</summary>
        /// <param name="txtBox">The text box.</param>
        /// <param name="txtBlockUserName">Name of the text block user.</param>
        private bool validateTextBox(TextBox txtBox, string txtBlockUserName, int minValue, int maxValue)
        {
            // Returns true when the text parses as an int within the inclusive range from minValue
            // to maxValue. For example, with range 1..3, the text "4" fails the range check and
            // "a" fails the parse.
            int value = 0;

            // On each failure a message is shown and the whole text is selected, so the user can
            // type over the wrong value at once.
            if (!int.TryParse(txtBox.Text, out value))
            {
                MessageBox.Show(StringResources.ToolTip_Invalid_NumberFormat, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                txtBox.SelectionLength = txtBox.Text.Length;
                txtBox.SelectionStart = 0;
                return false;
            }

            // Both bounds are inclusive. minValue and maxValue also go into the message, so the
            // user sees the allowed range.
            if ((value < minValue) || (value > maxValue))
            {
                MessageBox.Show(string.Format(StringResources.ToolTip_OutOfRange_Number, txtBlockUserName, minValue, maxValue), Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                txtBox.SelectionLength = txtBox.Text.Length;
                txtBox.SelectionStart = 0;
                return false;
            }

            return true;
        }

        /// <summary>Validates the column span TXT box view.</summary>
        /// <param name="columnNumber">The column number.</param>
        /// <param name="txtBlockUserName">Name of the text block user.</param>
        private bool validateColumnSpanTxtBoxView(int columnNumber, string txtBlockUserName)
        {
            // Checks the view column span against the grid width, starting from the given 1-based
            // column.
            int value = 0;

            if (!int.TryParse(txtBoxViewColumnSpan.Text, out value))
            {
                MessageBox.Show(StringResources.ToolTip_Invalid_NumberFormat, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                txtBoxViewColumnSpan.SelectionLength = txtBoxViewColumnSpan.Text.Length;
                txtBoxViewColumnSpan.SelectionStart = 0;
                return false;
            }

            // The last column covered, columnNumber + span - 1, must not pass ColumnsCount. For
            // example, with ColumnsCount 4 and column 3, a span of 2 covers columns 3..4 and
            // passes. A span of 3 gives 3+3-1=5, which is greater than 4, so it fails, and the
            // message shows the range 1..2 (4-3+1).
            if ((value < 1) || (((columnNumber + value - 1) > ColumnsCount)))
            {
                MessageBox.Show(string.Format(StringResources.ToolTip_OutOfRange_Number, txtBlockUserName, 1, ColumnsCount - columnNumber + 1), Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                txtBoxViewColumnSpan.SelectionLength = txtBoxViewColumnSpan.Text.Length;
                txtBoxViewColumnSpan.SelectionStart = 0;
                return false;
            }

            return true;
        }

        /// <summary>Validates the column span TXT box.</summary>
        /// <param name="columnNumber">The column number.</param>
        /// <param name="txtBlockUserName">Name of the text block user.</param>
        private bool validateColumnSpanTxtBox(int columnNumber, string txtBlockUserName)
        {
            int value = 0;

            if (!int.TryParse(txtBoxColumnSpan.Text, out value))
            {
                MessageBox.Show(StringResources.ToolTip_Invalid_NumberFormat, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                txtBoxColumnSpan.SelectionLength = txtBoxColumnSpan.Text.Length;
                txtBoxColumnSpan.SelectionStart = 0;
                return false;
            }

            // Same rule as for the view span, applied to the button's column span text box. With
            // ColumnsCount 1, which is the default, and column 1, only a span of 1 passes.
            if ((value < 1) || (((columnNumber + value - 1) > ColumnsCount)))
            {
                MessageBox.Show(string.Format(StringResources.ToolTip_OutOfRange_Number, txtBlockUserName, 1, ColumnsCount - columnNumber + 1), Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                txtBoxColumnSpan.SelectionLength = txtBoxColumnSpan.Text.Length;
                txtBoxColumnSpan.SelectionStart = 0;
                return false;
            }

            return true;
        }

        /// <summary>Validates the row span TXT box view.</summary>
        /// <param name="rowNumber">The row number.</param>
        /// <param name="txtBlockUserName">Name of the text block user.</param>
        private bool validateRowSpanTxtBoxView(int rowNumber, string txtBlockUserName)
        {
            // Checks the view row span against RowsCount, starting from the given 1-based row.
            int value = 0;

            if (!int.TryParse(txtBoxViewRowSpan.Text, out value))
            {
                MessageBox.Show(StringResources.ToolTip_Invalid_NumberFormat, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                txtBoxViewRowSpan.SelectionLength = txtBoxViewRowSpan.Text.Length;
                txtBoxViewRowSpan.SelectionStart = 0;
                return false;
            }

            // With the default RowsCount of 3 and row 2, spans 1 and 2 pass. A span of 3 gives
            // 2+3-1=4, which is greater than 3, so it fails, and the message shows the range 1..2.
            if ((value < 1) || (((rowNumber + value - 1) > RowsCount)))
            {
                MessageBox.Show(string.Format(StringResources.ToolTip_OutOfRange_Number, txtBlockUserName, 1, RowsCount - rowNumber + 1), Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                txtBoxViewRowSpan.SelectionLength = txtBoxViewRowSpan.Text.Length;
                txtBoxViewRowSpan.SelectionStart = 0;
                return false;
            }

            return true;
        }

        /// <summary>Validates the row span TXT box.</summary>
        /// <param name="rowNumber">The row number.</param>
        /// <param name="txtBlockUserName">Name of the text block user.</param>
        private bool validateRowSpanTxtBox(int rowNumber, string txtBlockUserName)
        {
            // Same rule as for the view row span, applied to the button's row span text box.
            int value = 0;

            if (!int.TryParse(txtBoxRowSpan.Text, out value))
            {
                MessageBox.Show(StringResources.ToolTip_Invalid_NumberFormat, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                txtBoxRowSpan.SelectionLength = txtBoxRowSpan.Text.Length;
                txtBoxRowSpan.SelectionStart = 0;
                return false;
            }

            // The largest allowed span is RowsCount - rowNumber + 1. For example, row 3 of 3
            // allows only a span of 1.
            if ((value < 1) || (((rowNumber + value - 1) > RowsCount)))
            {
                MessageBox.Show(string.Format(StringResources.ToolTip_OutOfRange_Number, txtBlockUserName, 1, RowsCount - rowNumber + 1), Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                txtBoxRowSpan.SelectionLength = txtBoxRowSpan.Text.Length;
                txtBoxRowSpan.SelectionStart = 0;
                return false;
            }

            return true;
        }

        /// <summary>Sets the default grid parameters.</summary>
        private void SetDefaultGridParameters()
        {
            // Sets all eight position and span boxes to "1", so that applying values before any
            // selection loads them places items at the top-left cell with a span of one.
            txtBoxColumn.Text = "1";
            txtBoxColumnSpan.Text = "1";
            txtBoxRow.Text = "1";
            txtBoxRowSpan.Text = "1";

            txtBoxViewColumn.Text = "1";
            txtBoxViewColumnSpan.Text = "1";
            txtBoxViewRow.Text = "1";
            txtBoxViewRowSpan.Text = "1";
        }

        /// <summary>Fills the processor number CMB.</summary>
        private void FillProcessorsNum()
        {
            // Lists one entry, "1" through n, for each processor that this process is allowed to
            // run on.
            cmbProcessorNumber.Items.Clear();

            // The affinity mask has one set bit per usable processor. Its position in the mask
            // does not matter here; only the count of set bits does.
            long mask = Process.GetCurrentProcess().ProcessorAffinity.ToInt64();
            int processorsNum = 0;
            // Each pass counts one set bit. For example, mask 1011 in binary becomes 1010, then
            // 1000, then 0, which gives three passes and the items "1", "2" and "3".
            while (mask != 0)
            {
                processorsNum++;

                cmbProcessorNumber.Items.Add(processorsNum.ToString());

                // mask & (mask - 1) clears the lowest set bit, so the loop runs once for each set
                // bit and then ends at zero. This holds even when the top bit is set.
                mask &= (mask - 1);
            }

            // With no buttons, the first entry is selected. Otherwise the selection comes from the
            // current button's ProcessorsUse when buttonsListBox_SelectionChanged runs.
            if (_buttonsColl.Count == 0)
            {
                cmbProcessorNumber.SelectedIndex = 0;
            }
        }

        /// <summary>Fills the plugin CMB.</summary>
        private void FillPluginCmb()
        {
            // Items are the PluginInfo objects themselves. SetButtonPlugin and SetButtonParameters
            // read SelectedItem back as a PluginInfo.
            cmbTitlePlugin.Items.Clear();

            if (_titlePluginMgr != null)
            {
                foreach (PluginInfo pluginInfo in _titlePluginMgr.Plugins)
                {
                    cmbTitlePlugin.Items.Add(pluginInfo);
                }
            }
        }

        /// <summary>Fills the GPI CMB.</summary>
        private void FillGPICmb()
        {
            // Builds the GPI choices from the GPI server. The first entry is
            // SpecialButtonDesc.EmptyString, which stands for "no GPI".
            cmbGPIButton.Items.Clear();

            if (_gpiMgr != null)
            {
                try
                {
                    // Putting the no-GPI entry first makes it selectable even when the server
                    // reports no GPIs or the loop below fails partway.
                    cmbGPIButton.Items.Add(SpecialButtonDesc.EmptyString);

                    int gpiNum = 0;
                    // Asks for the count first, then reads each GPI by its 0-based index.
                    _gpiMgr.GetCountOfGPIs(out gpiNum);
                    for (int index = 0; index < gpiNum; index++)
                    {
                        string gpiName;
                        SLGPISERVERDLib.CGPITypes gpiIpType;
                        int gpiIpIndex;

                        _gpiMgr.GetGPIInfoByIndex(index, out gpiName, out gpiIpType, out gpiIpIndex);

                        // GPIs with a null or empty name are skipped. Names are added as plain
                        // strings, so selection compares by string value.
                        if (!string.IsNullOrEmpty(gpiName))
                        {
                            cmbGPIButton.Items.Add(gpiName);
                        }
                    }
                }
                catch
                {
                    // do nothing.
                }
            }
        }

        /// <summary>Selects the same position buttons.</summary>
        private void SelectSamePositionButtons()
        {
            // Shows every other button whose top-left grid cell matches the current button's, and
            // hides all the rest, including the current button itself. Spans are not compared.
            // When there is no current item, no visibility changes.
            ICollectionView view = CollectionViewSource.GetDefaultView(_buttonsColl);
            if (view == null)
            {
                return;
            }

            // Set buttmons with same position to be visible.
            ButtonInfo currentButtonInfo = view.CurrentItem as ButtonInfo;
            if (currentButtonInfo != null)
            {
                // Row and column are 0-based Grid indexes taken from the current button's attached
                // properties.
                int row = Grid.GetRow(currentButtonInfo.Button);
                int column = Grid.GetColumn(currentButtonInfo.Button);

                foreach (ButtonInfo buttonInfo in this._buttonsColl)
                {
                    // The third condition keeps the current button out of the visible set even
                    // though its own position always matches.
                    if ((Grid.GetRow(buttonInfo.Button) == row) && (Grid.GetColumn(buttonInfo.Button) == column) && (buttonInfo.Button != currentButtonInfo.Button))
                    {
                        buttonInfo.Button.Visible = Visibility.Visible;
                    }
                    else
                    {
                        buttonInfo.Button.Visible = Visibility.Hidden;
                    }
                }
            }
        }

        /// <summary>Finds the button that already uses the specified shortcut key.</summary>
        /// <param name="key">        The key.</param>
        /// <param name="btnText">    The BTN text.</param>
        private void ContainsShortCut(ShortCutKey key, out string btnText)
        {
            // Sets btnText to the name of a button or special button that already uses the key, or
            // leaves it empty when none does or the key is null.
            btnText = string.Empty;

            if (key == null)
            {
                return;
            }

            // There is no break here, so when several buttons match, the last one wins. The
            // current button is included, so its own shortcut reports its own name.
            foreach (ButtonInfo buttonInfo in this._buttonsColl)
            {
                if ((buttonInfo != null) && (buttonInfo.ShortCut == key))
                {
                    btnText = buttonInfo.ButtonName;
                }
            }

            // A match among the special buttons overrides any button match, and the first such
            // match ends the search.
            foreach (SpecialButtonDesc specBtnDesc in this._specButtons)
            {
                if (specBtnDesc.ShortCut == key)
                {
                    btnText = specBtnDesc.Name;
                    break;
                }
            }

            return;
        }

        /// <summary>Finds the button that already uses the specified GPI.</summary>
        /// <param name="gpiName">Name of the GPI.</param>
        /// <param name="btnText">The BTN text.</param>
        private void ContainsGPIButton(string gpiName, out string btnText)
        {
            // Sets btnText to the holder of the GPI name, or leaves it null when the name is empty
            // or unused. Buttons are searched before special buttons, and the first match returns.
            btnText = null;
            if (!string.IsNullOrEmpty(gpiName))
            {
                foreach (ButtonInfo buttonInfo in _buttonsColl)
                {
                    if (buttonInfo != null)
                    {
                        // Button names are compared case-sensitively, and the reported text is the
                        // button's Content, not its ButtonName.
                        if (string.Compare(buttonInfo.GpiButtonName, gpiName) == 0)
                        {
                            btnText = buttonInfo.Button.Content.ToString();
                            return;
                        }
                    }
                }

                // Special button GPI names are compared ignoring case.
                foreach (SpecialButtonDesc specBtnDesc in this._specButtons)
                {
                    if (string.Compare(specBtnDesc.GPIButton, gpiName, true) == 0)
                    {
                        btnText = specBtnDesc.Name;
                        return;
                    }
                }
            }
        }

        /// <summary>Fills the view plugin CMB.</summary>
        private void FillPluginViewCmb()
        {
            // Lists the view plugins from the manager as PluginInfo items, separately from the
            // title plugin list.
            cmbTitleViewPlugin.Items.Clear();

            if (this.cmbTitleViewPlugin != null)
            {
                foreach (PluginInfo pluginInfo in _titlePluginMgr.ViewPlugins)
                {
                    cmbTitleViewPlugin.Items.Add(pluginInfo);
                }
            }
        }

        /// <summary>Determines whether [contains view plugin] [the specified plugin name].</summary>
        /// <param name="pluginName">Name of the plugin.</param>
        /// <returns>
        ///   <c>true</c> if [contains view plugin] [the specified plugin name]; otherwise, <c>false</c>.
        /// </returns>
        private bool ContainsViewPlugin(string pluginName)
        {
            // True when any canvas, including the one being edited, already hosts a plugin with
            // this name, by a case-sensitive, culture-aware compare.
            foreach (CanvasInfo canvasInfo in _canvasesColl)
            {
                if ((canvasInfo.TitlePlugin != null) && (string.Compare(canvasInfo.TitlePlugin.Name, pluginName) == 0))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>Sets the canvas plugin.</summary>
        /// <param name="canvasInfo">The canvas info.</param>
        private bool SetCanvasParameters(CanvasInfo canvasInfo)
        {
            // Validates the four view boxes, writes them to the canvas's Grid attached properties,
            // and then sets its view plugin. Returns false after showing a message on invalid
            // input or an exception. A null canvas counts as success with nothing to do.
            try
            {
                // btnConfigViewPlugin_Click and txtBoxViewColumn_LostFocus call this only when
                // there is a current canvas, but the check also keeps a null argument from
                // reaching the Grid calls.
                if (canvasInfo == null)
                {
                    return true;
                }

                // The column is checked before the span, because the span's allowed range depends
                // on the column. The row is checked before the row span for the same reason.
                if (!validateTextBox(this.txtBoxViewColumn, "View column", 1, ColumnsCount))
                {
                    return false;
                }

                int value = 0;
                // The column text has just passed validation, so this parse yields the user's
                // column. The fallback of 1 covers only a failed parse.
                if (!int.TryParse(txtBoxViewColumn.Text, out value))
                {
                    value = 1;
                }
                // Each failure has already shown its own message, so callers only need the false
                // result.
                if (!validateColumnSpanTxtBoxView(value, "View column span"))
                {
                    return false;
                }

                if (!validateTextBox(this.txtBoxViewRow, "View row", 1, RowsCount))
                {
                    return false;
                }

                if (!int.TryParse(this.txtBoxViewRow.Text, out value))
                {
                    value = 1;
                }
                if (!this.validateRowSpanTxtBoxView(value, "View row span"))
                {
                    return false;
                }

                // Writing starts only after all four checks pass, so a partly invalid entry leaves
                // the canvas position unchanged.
                if (!int.TryParse(this.txtBoxViewColumn.Text, out value))
                {
                    value = 1;
                }
                // The text is 1-based and Grid indexes are 0-based. For example, "2" becomes
                // column index 1. Spans are written as typed.
                Grid.SetColumn(canvasInfo.Canvas, value - 1);

                if (!int.TryParse(this.txtBoxViewColumnSpan.Text, out value))
                {
                    value = 1;
                }
                Grid.SetColumnSpan(canvasInfo.Canvas, value);

                if (!int.TryParse(this.txtBoxViewRow.Text, out value))
                {
                    value = 1;
                }
                Grid.SetRow(canvasInfo.Canvas, value - 1);

                if (!int.TryParse(this.txtBoxViewRowSpan.Text, out value))
                {
                    value = 1;
                }
                Grid.SetRowSpan(canvasInfo.Canvas, value);

                // The position is already written at this point. A later false return, for example
                // when the selected item is not a PluginInfo, keeps the new position.
                if (cmbTitleViewPlugin.SelectedItem != null)
                {
                    PluginInfo pluginSelected = cmbTitleViewPlugin.SelectedItem as PluginInfo;
                    if (pluginSelected != null)
                    {
                        // When any canvas already hosts this plugin name, no instance is created.
                        // The call still returns true, so the canvas keeps whatever plugin it had,
                        // or none.
                        if (!ContainsViewPlugin(pluginSelected.Name))
                        {
                            // A new instance is created only when the name differs, ignoring case,
                            // so reapplying the same choice keeps the existing instance and its
                            // configuration.
                            if ((canvasInfo.TitlePlugin == null)
                              || (string.Compare(canvasInfo.TitlePlugin.Name, pluginSelected.Name, true, CultureInfo.InvariantCulture) != 0))
                            {
                                //Here we do not copy and set the runtime configuration from the original button, because it is just a view plugin.
                                ITitleViewPlugin titlePlugin = null;
                                _titlePluginMgr.CreateViewPlugin(pluginSelected.Name, out titlePlugin);

                                canvasInfo.TitlePlugin = titlePlugin;
                            }
                        }

                        return true;
                    }
                }
                else
                {
                    // A cleared view plugin selection, for example after btnReset_Click, removes
                    // the canvas's plugin when parameters are next applied.
                    canvasInfo.TitlePlugin = null;
                    return true;
                }

                // Reached only when the selected item is not a PluginInfo.
                return false;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            return false;
        }

        /// <summary>Sets the button plugin.</summary>
        private bool SetButtonPlugin()
        {
            // Replaces the current button's plugin with a new instance of the plugin selected in
            // cmbTitlePlugin. Returns false only when there is no collection view. With no current
            // button, no selection, or the same plugin name, it does nothing and returns true.
            ICollectionView view = CollectionViewSource.GetDefaultView(_buttonsColl);
            if (view == null)
            {
                return false;
            }

            ButtonInfo buttonInfo = view.CurrentItem as ButtonInfo;
            if ((buttonInfo != null) && (this.cmbTitlePlugin.SelectedItem != null))
            {
                PluginInfo pluginSelected = this.cmbTitlePlugin.SelectedItem as PluginInfo;
                if (pluginSelected != null)
                {
                    // The name compare ignores case. When buttonsListBox_SelectionChanged selects
                    // the button's own plugin, the names match, so the existing instance and its
                    // configuration survive.
                    if ((buttonInfo.TitlePlugin == null) || (string.Compare(buttonInfo.TitlePlugin.Name, pluginSelected.Name, true, CultureInfo.InvariantCulture) != 0))
                    {
                        //Here we do not copy and set the runtime configuration from the original button, because it is a new plugin.
                        ITitlePluginExt titlePlugin = null;
                        _titlePluginMgr.CreatePlugin(pluginSelected.Name, out titlePlugin);

                        buttonInfo.TitlePlugin = titlePlugin;
                    }
                }
            }

            // A true result does not mean a plugin was created.
            return true;
        }

        /// <summary>Sets the button parameters.</summary>
        private bool SetButtonParameters()
        {
            // Copies the editing panel into the current button: processors, name, validated grid
            // position, title plugin and disabled flag. It then refreshes which buttons share the
            // current cell. Returns false on invalid input or an exception.
            ICollectionView view = CollectionViewSource.GetDefaultView(_buttonsColl);
            if (view == null)
            {
                return false;
            }

            ButtonInfo buttonInfo = view.CurrentItem as ButtonInfo;
            if (buttonInfo != null)
            {
                try
                {
                    // Processors number.
                    int value = _cDefaultProcessorsNum;
                    // A missing or non-numeric processor selection falls back to
                    // _cDefaultProcessorsNum. The processor count and the button name are stored
                    // before validation, so a later validation failure keeps them.
                    if ((cmbProcessorNumber.SelectedItem == null) || (!int.TryParse(cmbProcessorNumber.SelectedItem.ToString(), out value)))
                    {
                        value = _cDefaultProcessorsNum;
                    }
                    buttonInfo.ProcessorsUse = value;

                    // Button name.
                    buttonInfo.ButtonName = buttonNameTxtBox.Text;

             
                    // The validation order is column, column span, row, row span. A failure
                    // returns before any Grid property is written.
                    if (!validateTextBox(txtBoxColumn, "Column", 1, ColumnsCount))
                    {
                        return false;
                    }

                    if (!int.TryParse(this.txtBoxColumn.Text, out value))
                    {
                        value = 1;
                    }
                    // The span is checked against the column just parsed. For example, with
                    // ColumnsCount 3 and column 2, the span can be 1 or 2.
                    if (!validateColumnSpanTxtBox(value, "Column span"))
                    {
                        return false;
                    }

                    if (!validateTextBox(txtBoxRow, "Row", 1, RowsCount))
                    {
                        return false;
                    }

                    if (!int.TryParse(this.txtBoxRow.Text, out value))
                    {
                        value = 1;
                    }
                    if (!validateRowSpanTxtBox(value, "Row span"))
                    {
                        return false;
                    }

                    // All four values have passed validation, so each parse here returns the
                    // number typed. The 1-based text becomes a 0-based Grid index.
                    if (!int.TryParse(this.txtBoxColumn.Text, out value))
                    {
                        value = 1;
                    }
                    // Moving the button changes which buttons SelectSamePositionButtons treats as
                    // sharing its cell at the end of this method.
                    Grid.SetColumn(buttonInfo.Button, value - 1);

                    if (!int.TryParse(this.txtBoxColumnSpan.Text, out value))
                    {
                        value = 1;
                    }
                    Grid.SetColumnSpan(buttonInfo.Button, value);

                    if (!int.TryParse(this.txtBoxRow.Text, out value))
                    {
                        value = 1;
                    }
                    Grid.SetRow(buttonInfo.Button, value - 1);

                    if (!int.TryParse(this.txtBoxRowSpan.Text, out value))
                    {
                        value = 1;
                    }
                    Grid.SetRowSpan(buttonInfo.Button, value);

                    //Title plugin.
                    if (cmbTitlePlugin.SelectedItem != null)
                    {
                        PluginInfo pluginSelected = cmbTitlePlugin.SelectedItem as PluginInfo;
                        if (pluginSelected != null)
                        {
                            // This is the same rule as SetButtonPlugin: a new instance only when
                            // the name differs, ignoring case. A null plugin selection leaves the
                            // button's plugin unchanged here.
                            if ((buttonInfo.TitlePlugin == null)
                              || (string.Compare(buttonInfo.TitlePlugin.Name, pluginSelected.Name, true, CultureInfo.InvariantCulture) != 0))
                            {
                                //Here we do not copy and set the runtime configuration from the original button, because is is a new plugin.
                                ITitlePluginExt titlePlugin = null;
                                _titlePluginMgr.CreatePlugin(pluginSelected.Name, out titlePlugin);

                                buttonInfo.TitlePlugin = titlePlugin;
                            }
                        }
                    }

                    //Disable the button??
                    buttonInfo.Disabled = checkBoxDisabled.IsChecked ?? false;
                }
                catch (Exception e)
                {
                    // This message box is shown without the dialog Title, unlike the other
                    // handlers.
                    MessageBox.Show(e.Message);
                    return false;
                }
            }

            // Change the visible buttons.
            SelectSamePositionButtons();

            return true;
        }

        /// <summary>
        ///   Assigns this instance.
        /// </summary>
        private void Assign()
        {
            // Copies the shortcut held in txtShortCut.DataContext onto the current button. A null
            // DataContext, left by Backspace or an empty shortcut, clears the button's shortcut.
            if (_buttonsColl == null)
            {
                return;
            }

            ICollectionView view = CollectionViewSource.GetDefaultView(_buttonsColl);

            if (view == null)
            {
                return;
            }

            // The shortcut comes from the text box's DataContext, not from parsing its text.
            // txtShortCut_PreviewKeyDown and buttonsListBox_SelectionChanged keep that DataContext
            // in step with the text.
            ButtonInfo buttonInfo = view.CurrentItem as ButtonInfo;
            if (buttonInfo != null)
            {
                // Change the shortcut assignment.
                buttonInfo.ShortCut = this.txtShortCut.DataContext as ShortCutKey;
            }
        }

        /// <summary>
        ///   Assigns the GPI.
        /// </summary>
        private void AssignGPI()
        {
            // Stores the GPI selected in cmbGPIButton on the current button, then shows the button
            // as the holder and disables the Assign GPI button until the selection changes.
            ICollectionView view = CollectionViewSource.GetDefaultView(_buttonsColl);
            if (view == null)
            {
                return;
            }

            ButtonInfo buttonInfo = view.CurrentItem as ButtonInfo;
            if (buttonInfo != null)
            {
                // Change the GPI assignment.
                buttonInfo.GpiButtonName = (cmbGPIButton.SelectedItem != null) ? cmbGPIButton.SelectedItem.ToString() : SpecialButtonDesc.EmptyString;
                // The current button's Content is shown as the holder only when a real GPI was
                // stored, meaning neither an empty string nor the EmptyString entry. Otherwise the
                // holder box is cleared.
                this.txtGPIButtonUsed.Text = ((buttonInfo.GpiButtonName != string.Empty) && (string.Compare(buttonInfo.GpiButtonName, SpecialButtonDesc.EmptyString) != 0)) ? buttonInfo.Button.Content.ToString() : string.Empty;
                // The button stays disabled until cmbGPIButton_SelectionChanged or
                // buttonsListBox_SelectionChanged enables it again.
                this.btnAssignGPI.IsEnabled = false;
            }
        }

        /// <summary>Applies the specified e.</summary>
        /// <param name="e">The RoutedEventArgs instance containing the event data.</param>
        private void Apply(RoutedEventArgs e)
        {
            // Assign the ShortCut before save button & canvas parameters, because the
            // function Assign ues get the current item from the collection of button.
            if (btnAssign.IsEnabled)
            {
                // Assign is enabled only when the shortcut box holds a key that was not yet
                // stored. This is how OK or Configure saves a shortcut the user typed but did not
                // assign.
                Assign();
            }

            // Assign the GPI Button before save button & canvas parameters, because the
            // function Assign ues get the current item from the collection of button.
            if (btnAssignGPI.IsEnabled)
            {
                // Assign GPI is enabled only for a pending, unused GPI choice, so an unassigned
                // GPI selection is committed here.
                AssignGPI();
            }

            // Save button parameters.
            if (!SetButtonParameters())
            {
                // Handled is the failure signal read by btnOk_Click and both plugin configuration
                // handlers. When button parameters fail, canvas parameters are not saved.
                e.Handled = true;
                return;
            }

            // Save canvas parameters.
            ICollectionView canvasView = CollectionViewSource.GetDefaultView(this._canvasesColl);
            // Returning here does not set Handled, so the caller goes on.
            if (canvasView == null)
            {
                return;
            }

            CanvasInfo canvasInfo = canvasView.CurrentItem as CanvasInfo;
            if (canvasInfo != null)
            {
                // With no current canvas, only the button parameters are saved and Apply succeeds.
                if (!SetCanvasParameters(canvasInfo))
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        #endregion

        #region Event Handles

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Bindings inside mainGrid resolve against this dialog's public properties.
                mainGrid.DataContext = this;

                // The combos are filled before the list boxes select their first item, because the
                // selection code picks entries in these combos. Without items there, those
                // selections would find nothing.
                FillProcessorsNum();
                SetDefaultGridParameters();
                FillPluginViewCmb();
                FillPluginCmb();
                FillGPICmb();

                // Each list box shows its collection, and index 0 makes the first button and
                // canvas current when any exist.
                buttonsListBox.DataContext = _buttonsColl;
                buttonsListBox.SelectedIndex = 0;

                listBoxViewPlugin.DataContext = _canvasesColl;
                listBoxViewPlugin.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        #region Button Events

        /// <summary>
        ///   Handles the Click event of the btnAddButton control.
        /// </summary>
        private void btnAddButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The new button starts with default position, plugin and shortcut, and its name
                // takes a number from ButtonWithID.ButtonID.
                ButtonInfo buttonInfo = new ButtonInfo();
                buttonInfo.ButtonName = string.Format("Button{0}", ButtonWithID.ButtonID);
                _buttonsColl.Add(buttonInfo);


                // When the list had nothing selected, which happens when the first button is
                // added, the first entry is selected so that the editing panel has a current item.
                if (buttonsListBox.SelectedIndex == -1)
                {
                    buttonsListBox.SelectedIndex = 0;
                }

                // Change the visible buttons.
                SelectSamePositionButtons();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        ///   Handles the Click event of the btnRemoveButton control.
        /// </summary>
        private void btnRemoveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The current button is removed. With no current item, the cast gives null and
                // Remove returns false, so nothing changes.
                ICollectionView view = CollectionViewSource.GetDefaultView(_buttonsColl);
                if (view == null)
                {
                    return;
                }

                ButtonInfo buttonInfo = view.CurrentItem as ButtonInfo;
                // The remove makes no other change here; the next selection change reloads the
                // editing panel.
                _buttonsColl.Remove(buttonInfo);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        ///   Handles the SelectionChanged event of the buttonsListBox control.
        /// </summary>
        private void buttonsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // With more than one item selected the panel is not reloaded, because every method
                // here edits the single current item.
                if (buttonsListBox.SelectedItems.Count > 1)
                {
                    e.Handled = true;
                    return;
                }

                // Change the visible buttons.
                SelectSamePositionButtons();

                ICollectionView view = CollectionViewSource.GetDefaultView(_buttonsColl);
                if (view == null)
                {
                    return;
                }

                ButtonInfo buttonInfo = view.CurrentItem as ButtonInfo;

                // Loads every field of the editing panel from the current button. Buttons without
                // a Button control are skipped.
                if ((buttonInfo != null) && (buttonInfo.Button != null))
                {
                    // the button panel
                    if (buttonInfo.Button.Content != null)
                    {
                        buttonNameTxtBox.Text = buttonInfo.ButtonName;
                    }
                    // Both assign buttons start enabled. The shortcut branch below disables Assign
                    // when the button already holds a shortcut.
                    btnAssign.IsEnabled = true;
                    btnAssignGPI.IsEnabled = true;

                    // ShortCut
                    if (buttonInfo.ShortCut != null)
                    {
                        // The stored key is also put in DataContext, because Assign reads the key
                        // from there rather than from the text.
                        txtShortCut.Text = buttonInfo.ShortCut.ToString();
                        txtShortCutUsed.Text = buttonInfo.Button.Content.ToString();
                        btnAssign.IsEnabled = false;
                        txtShortCut.DataContext = buttonInfo.ShortCut;
                    }
                    else
                    {
                        txtShortCut.Text = string.Empty;
                        txtShortCutUsed.Text = string.Empty;
                        txtShortCut.DataContext = null;
                    }

                    // GPI
                    if (!string.IsNullOrEmpty(buttonInfo.GpiButtonName))
                    {
                        // The GPI combo holds plain strings, so this selects the entry equal to
                        // the stored name. A name the server no longer lists selects nothing.
                        cmbGPIButton.SelectedItem = buttonInfo.GpiButtonName;
                    }
                    else
                    {
                        cmbGPIButton.SelectedItem = SpecialButtonDesc.EmptyString;
                    }
                    this.txtShortCutUsed.Text = string.Empty;

                    // Row amd column.
                    txtBoxColumn.Text = (Grid.GetColumn(buttonInfo.Button) + 1).ToString();
                    // Grid indexes are shown 1-based. For example, row index 0 appears as "1".
                    // Spans are shown as stored.
                    txtBoxColumnSpan.Text = Grid.GetColumnSpan(buttonInfo.Button).ToString();
                    txtBoxRow.Text = (Grid.GetRow(buttonInfo.Button) + 1).ToString();
                    txtBoxRowSpan.Text = Grid.GetRowSpan(buttonInfo.Button).ToString();

                    //Disable the button
                    checkBoxDisabled.IsChecked = buttonInfo.Disabled;

                    // Plugin.
                    if (buttonInfo.TitlePlugin != null)
                    {
                        cmbTitlePlugin.SelectedValue = buttonInfo.TitlePlugin.Name;
                        // The processor combo is enabled only when the plugin implements IAnimator
                        // and reports SupportedMultithreading. Otherwise the null-conditional
                        // gives null and the result is false.
                        cmbProcessorNumber.IsEnabled = (buttonInfo.TitlePlugin as IAnimator)?.SupportedMultithreading ?? false;
                        this.btnRuntimeConfigPlugin.IsEnabled = buttonInfo.TitlePlugin.SupportedRunTimeConfig;
                    }
                    else
                    {
                        cmbTitlePlugin.SelectedItem = null;
                        this.btnRuntimeConfigPlugin.IsEnabled = false;
                    }

                    if (cmbProcessorNumber.IsEnabled)
                    {
                        // The stored count is capped at the number of listed processors. For
                        // example, ProcessorsUse 8 on a 4-processor affinity selects "4".
                        cmbProcessorNumber.SelectedValue = Math.Min(buttonInfo.ProcessorsUse, cmbProcessorNumber.Items.Count).ToString();

                        // A count with no matching entry, such as 0 or a negative number, selects
                        // nothing and falls back to "1".
                        if (cmbProcessorNumber.SelectedIndex == -1)
                        {
                            cmbProcessorNumber.SelectedValue = "1";
                        }
                    }
                    else
                    {
                        // With the combo disabled the display is reset to "1". The button's stored
                        // ProcessorsUse is not changed here.
                        cmbProcessorNumber.SelectedValue = "1";
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        ///   Handles the Click event of the btnOk control.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Apply marks the event handled when validation fails, and that keeps the dialog
                // open.
                Apply(e);
                if (e.Handled)
                {
                    // The validation of current button has failed, so do not close the dialog.
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            // An exception thrown by Apply is only reported, and the dialog still closes with a
            // true result. Setting DialogResult closes a window opened with ShowDialog.
            DialogResult = true;
        }

        /// <summary>Handles the Click event of the btnConfigPlugin control.</summary>
        private void btnConfigPlugin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Set button parameters & canvases parameters before plugin configuration, 
                // because they may be used during plugin configuration.
                Apply(e);
                if (e.Handled)
                {
                    // The validation of current button has failed, so do not configure the plugin.
                    return;
                }

                ICollectionView view = CollectionViewSource.GetDefaultView(_buttonsColl);
                if (view == null)
                {
                    return;
                }

                ButtonInfo buttonInfo = view.CurrentItem as ButtonInfo;
                if ((buttonInfo != null) && (buttonInfo.TitlePlugin != null))
                {
                    bool b;
                    // The plugin's own dialog runs after Apply, so it sees the button's saved
                    // position and settings. Its out result is not used.
                    buttonInfo.TitlePlugin.ShowConfigDialog(this, out b);

                    // SupportedRunTimeConfig is read again after configuration, and the runtime
                    // configuration button follows the new value.
                    this.btnRuntimeConfigPlugin.IsEnabled = buttonInfo.TitlePlugin.SupportedRunTimeConfig;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>Handles the Click event of the btnRuntimeConfigPlugin control.</summary>
        private void btnRuntimeConfigPlugin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Set button parameters & canvases parameters before plugin configuration, 
                // because they may be used during plugin configuration.
                Apply(e);
                if (e.Handled)
                {
                    // The validation of current button has failed, so do not configure the plugin.
                    return;
                }

                ICollectionView view = CollectionViewSource.GetDefaultView(_buttonsColl);
                if (view == null)
                {
                    return;
                }

                ButtonInfo buttonInfo = view.CurrentItem as ButtonInfo;
                if ((buttonInfo != null) && (buttonInfo.TitlePlugin != null))
                {
                    bool b;
                    // The plugin's runtime configuration dialog is opened with this window as
                    // owner. The out result is not used.
                    buttonInfo.TitlePlugin.ShowRunTimeConfigDialog(this, false, out b);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        ///   Handles the PreviewKeyDown event of the txtShortCut control.
        /// </summary>
        private void txtShortCut_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // Backspace with no modifiers clears the pending shortcut. Assign is then enabled so
            // that committing it removes the button's shortcut. This branch returns before Handled
            // is set.
            if ((e.Key == Key.Back) && (Keyboard.Modifiers == ModifierKeys.None)) // backspace go back...
            {
                this.txtShortCut.Text = string.Empty;
                this.txtShortCut.DataContext = null;
                this.btnAssign.IsEnabled = true;
                return;
            }
            else if ((e.Key != Key.LeftAlt) && (e.Key != Key.RightAlt)
                  && (e.SystemKey != Key.LeftAlt) && (e.SystemKey != Key.RightAlt)
                  && (e.Key != Key.LeftCtrl) && (e.Key != Key.RightCtrl)
                  && (e.SystemKey != Key.LeftCtrl) && (e.SystemKey != Key.RightCtrl)
                  && (e.Key != Key.LeftShift) && (e.Key != Key.RightShift)
                  && (e.SystemKey != Key.LeftShift) && (e.SystemKey != Key.RightShift))
            {
                // Reached only for a key that is not Alt, Ctrl or Shift. Pressing a modifier alone
                // builds nothing, so a combination is captured when its final key arrives.
                ShortCutKey key = null;
                // While Alt is held, WPF reports Key.System and puts the real key in SystemKey, so
                // the key is taken from SystemKey in that case.
                if (e.Key == Key.System)
                {
                    key = new ShortCutKey(e.SystemKey, Keyboard.Modifiers);
                }
                else
                {
                    key = new ShortCutKey(e.Key, Keyboard.Modifiers);
                }

                // if the item is in the black-list, it can be used for action task
                if (!NotAssignableKeyLst.Contains(key))
                {
                    // The text box shows the key and its DataContext holds it for Assign. A
                    // blocked key changes neither, and the previous value stays.
                    this.txtShortCut.Text = key.ToString();
                    this.txtShortCut.DataContext = key;

                    // Check whether it has been used by other shortcuts
                    string btnText = null;
                    // A key already held by a button, possibly the current one, or by a special
                    // button shows the holder's name and disables Assign, so one key cannot be
                    // given to two owners from here.
                    this.ContainsShortCut(key, out btnText);
                    if (string.IsNullOrEmpty(btnText))
                    {
                        this.txtShortCutUsed.Text = string.Empty;
                        this.btnAssign.IsEnabled = true;
                    }
                    else
                    {
                        this.txtShortCutUsed.Text = btnText;
                        this.btnAssign.IsEnabled = false;
                    }
                }
            }

            // Every key other than Backspace is marked handled, so the text box never inserts
            // typed characters. Its text only ever comes from this handler.
            e.Handled = true;
        }

        /// <summary>Handles the Click event of the btnAssign control.</summary>
        private void btnAssign_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Assign commits the key held in txtShortCut.DataContext to the current button.
                Assign();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>Handles the Click event of the btnAssignGPI control.</summary>
        private void btnAssignGPI_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // AssignGPI commits the GPI combo selection and disables the Assign GPI button
                // until the selection changes.
                AssignGPI();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>Handles the SelectionChanged event of the cmbGPIButton control.</summary>
        private void cmbGPIButton_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Updates the GPI holder box and enables Assign GPI only when the chosen GPI can
                // be assigned to the current button.
                if (this.cmbGPIButton.SelectedItem != null)
                {
                    string btnText = null;
                    // The EmptyString entry, matched ignoring case, means removing the current
                    // button's GPI.
                    if (string.Compare(this.cmbGPIButton.SelectedItem.ToString(), SpecialButtonDesc.EmptyString, true) == 0)
                    {
                        // Empty string means that the title button's GPI trigger must be de-assigned. 
                        this.txtGPIButtonUsed.Text = string.Empty;

                        ICollectionView view = CollectionViewSource.GetDefaultView(_buttonsColl);
                        if (view == null)
                        {
                            return;
                        }

                        ButtonInfo currentButtonInfo = view.CurrentItem as ButtonInfo;
                        if (currentButtonInfo != null)
                        {
                            // Unassigning is offered only when the button's stored name differs
                            // from the empty entry. A null stored name compares as different, so
                            // Assign stays enabled.
                            btnAssignGPI.IsEnabled = (string.Compare(currentButtonInfo.GpiButtonName, this.cmbGPIButton.SelectedItem.ToString(), true) != 0);
                        }
                    }
                    else
                    {
                        // Check whether it has been used by other shortcuts
                        this.ContainsGPIButton(this.cmbGPIButton.SelectedItem.ToString(), out btnText);
                        // When the GPI is free, Assign is enabled. When any button holds it,
                        // including the current one, or any special button holds it, the holder is
                        // shown and Assign is disabled.
                        if (string.IsNullOrEmpty(btnText))
                        {
                            this.txtGPIButtonUsed.Text = string.Empty;
                            this.btnAssignGPI.IsEnabled = true;
                        }
                        else
                        {
                            this.txtGPIButtonUsed.Text = btnText;
                            this.btnAssignGPI.IsEnabled = false;
                        }
                    }
                }
                else
                {
                    // A null selection, for example after Items.Clear in FillGPICmb, clears the
                    // holder box and leaves Assign enabled.
                    this.txtGPIButtonUsed.Text = string.Empty;
                    this.btnAssignGPI.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>Handles the Click event of the btnConfigSpecBtns control.</summary>
        private void btnConfigSpecBtns_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the special-button editor with this window as owner, sharing the GPI
                // server and the live button collection so the editor can see existing
                // assignments.
                SpecialButtonConfig dlg = new SpecialButtonConfig();

                dlg.Owner = this;
                dlg.GpiMgr = this._gpiMgr;
                dlg.ButtonsColl = this._buttonsColl;

                foreach (SpecialButtonDesc specBtnDesc in this._specButtons)
                {
                    // The editor receives Clone results rather than this list's entries, and this
                    // list changes only when the editor returns true.
                    dlg.SpecButtons.Add(specBtnDesc.Clone() as SpecialButtonDesc);
                }

                bool? dResult = dlg.ShowDialog();
                if (dResult.HasValue && dResult.Value)
                {
                    // Clear and re-add keep the same list object, which SpecButtons hands out, and
                    // fill it with the editor's objects.
                    this.SpecButtons.Clear();
                    foreach (SpecialButtonDesc specBtnDesc in dlg.SpecButtons)
                    {
                        this.SpecButtons.Add(specBtnDesc);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        #endregion

        #region Canvas Events

        /// <summary>
        ///   Handles the Click event of the btnReset control.
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the combo selection is cleared. The canvas loses its plugin when
                // SetCanvasParameters next runs, for example on Apply or when a view box loses
                // focus.
                cmbTitleViewPlugin.SelectedItem = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>Handles the Click event of the view plugin config button.</summary>
        private void btnConfigViewPlugin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Set canvas parameters before plugin configuration, because they may be 
                // used during plugin configuration.
                ICollectionView canvasView = CollectionViewSource.GetDefaultView(_canvasesColl);
                if (canvasView == null)
                {
                    return;
                }

                CanvasInfo canvasInfo = canvasView.CurrentItem as CanvasInfo;
                if (canvasInfo != null)
                {
                    // The result is not checked. After a validation message, the configuration
                    // dialog still opens for whatever plugin the canvas holds.
                    SetCanvasParameters(canvasInfo);
                    if (canvasInfo.TitlePlugin != null)
                    {
                        bool b;
                        canvasInfo.TitlePlugin.ShowConfigDialog(this, out b);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>Handles the Click event of the btnUp control.</summary>
        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ICollectionView view = CollectionViewSource.GetDefaultView(_buttonsColl);
                if (view == null)
                {
                    return;
                }

                // Moves the current button one place up by removing it and reinserting it, then
                // makes it current again so the same button stays selected. For example, position
                // 2 becomes position 1. At position 0 nothing happens.
                ButtonInfo buttonInfo = view.CurrentItem as ButtonInfo;
                int index = view.CurrentPosition;
                if ((buttonInfo != null) && (index > 0))
                {
                    // Remove and Insert raise collection change notifications, and a bound list
                    // box updates from them.
                    _buttonsColl.Remove(buttonInfo);
                    _buttonsColl.Insert(index - 1, buttonInfo);
                    view.MoveCurrentToPosition(index - 1);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>Handles the Click event of the btnDown control.</summary>
        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ICollectionView view = CollectionViewSource.GetDefaultView(_buttonsColl);
                if (view == null)
                {
                    return;
                }

                ButtonInfo buttonInfo = view.CurrentItem as ButtonInfo;
                int index = view.CurrentPosition;
                if ((buttonInfo != null) && (index < (_buttonsColl.Count - 1)))
                {
                    // This is the mirror of btnUp_Click. The button at the last index stays where
                    // it is. With no current item, the null check stops the move.
                    _buttonsColl.Remove(buttonInfo);
                    _buttonsColl.Insert(index + 1, buttonInfo);
                    view.MoveCurrentToPosition(index + 1);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        ///   Handles the Click event of the btnAddViewButton control.
        /// </summary>
        private void btnAddViewButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A canvas is created only while a view plugin is selected.
                if (cmbTitleViewPlugin.SelectedItem != null)
                {
                    // Canvas
                    CanvasInfo canvasInfo = new CanvasInfo();
                    // The new canvas takes its position from the view boxes and is added only when
                    // validation passes. If another canvas already hosts the selected plugin, the
                    // new canvas is still added, without a plugin.
                    if (SetCanvasParameters(canvasInfo))
                    {
                        this._canvasesColl.Add(canvasInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        ///   Handles the Click event of the btnRemoveViewButton control.
        /// </summary>
        private void btnRemoveViewButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ICollectionView view = CollectionViewSource.GetDefaultView(_canvasesColl);
                if (view == null)
                {
                    return;
                }

                // Removes the current canvas. With no current canvas nothing changes.
                CanvasInfo canvasInfo = view.CurrentItem as CanvasInfo;
                if (canvasInfo != null)
                {
                    this._canvasesColl.Remove(canvasInfo);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>Handles the SelectionChanged event of the listBoxViewPlugin control.</summary>
        private void listBoxViewPlugin_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ICollectionView canvasView = CollectionViewSource.GetDefaultView(_canvasesColl);
                if (canvasView == null)
                {
                    return;
                }

                CanvasInfo canvasInfo = canvasView.CurrentItem as CanvasInfo;
                if (canvasInfo != null)
                {
                    // Loads the view boxes from the current canvas, turning 0-based Grid indexes
                    // into 1-based text.
                    this.txtBoxViewColumn.Text = (Grid.GetColumn(canvasInfo.Canvas) + 1).ToString();
                    this.txtBoxViewColumnSpan.Text = Grid.GetColumnSpan(canvasInfo.Canvas).ToString();
                    this.txtBoxViewRow.Text = (Grid.GetRow(canvasInfo.Canvas) + 1).ToString();
                    this.txtBoxViewRowSpan.Text = Grid.GetRowSpan(canvasInfo.Canvas).ToString();
                    if (canvasInfo.TitlePlugin != null)
                    {
                        // The view combo is set by plugin name. A canvas with no plugin clears the
                        // selection.
                        cmbTitleViewPlugin.SelectedValue = canvasInfo.TitlePlugin.Name;
                    }
                    else
                    {
                        cmbTitleViewPlugin.SelectedItem = null;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>Handles the LostFocus event of the view position text boxes.</summary>
        private void txtBoxViewColumn_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                ICollectionView canvasView = CollectionViewSource.GetDefaultView(_canvasesColl);
                if (canvasView == null)
                {
                    return;
                }

                // If the user didn't save the text with "Apply" button,and just 
                // move the focus.The value has not been set.
                CanvasInfo canvas = canvasView.CurrentItem as CanvasInfo;
                if (canvas != null)
                {
                    // Values are written as soon as a view box loses focus, so they are kept
                    // without an explicit apply. Invalid input shows its message on every focus
                    // loss.
                    SetCanvasParameters(canvas);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        #endregion

        /// <summary>Handles the LostFocus event of the txtBoxColumn control.</summary>
        private void txtBoxColumn_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // The result is ignored. Invalid input only shows the validators' message, and the
                // values that passed are still stored.
                this.SetButtonParameters();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>Handles the SelectionChanged event of the cmbProcessorNumber control.</summary>
        private void cmbProcessorNumber_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ICollectionView view = CollectionViewSource.GetDefaultView(_buttonsColl);
                if (view == null)
                {
                    return;
                }

                ButtonInfo buttonInfo = view.CurrentItem as ButtonInfo;
                if (buttonInfo != null)
                {
                    // Processors number.
                    try
                    {
                        int value = _cDefaultProcessorsNum;
                        // SelectedItem is null after Items.Clear. ToString then throws a
                        // NullReferenceException, which the inner catch swallows, so ProcessorsUse
                        // is left unchanged.
                        if (!int.TryParse(cmbProcessorNumber.SelectedItem.ToString(), out value))
                        {
                            value = _cDefaultProcessorsNum;
                        }
                        buttonInfo.ProcessorsUse = value;
                    }
                    catch
                    {
                        // do nothing.
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>Handles the SelectionChanged event of the cmbTitlePlugin control.</summary>
        private void cmbTitlePlugin_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Choosing a plugin creates its instance on the current button at once, without
                // waiting for Apply. A null selection does nothing.
                this.SetButtonPlugin();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        #endregion

    }
}
