/*
 * Lets the user edit an Options instance in place: colours through Windows Forms colour dialogs,
 * affinity through AffinityDialog, FIFO size and fade timeout through text boxes, and board type
 * and target through two combo boxes. The board-type list holds only types whose TitleTargetHelper
 * manager exists, and choosing a type refills the board list with that manager's connected
 * targets. Text boxes are checked when they lose focus, then parsed again by OK, which writes the
 * remaining values and closes the dialog only when the registration check passes. Colour and
 * affinity picks are written to the passed object immediately, even if the dialog is later
 * cancelled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Forms;
using SLTitleHelperLib;

namespace BraleLin
{
    /// <summary>
    /// Interaction logic for OptionsDialog.xaml
    /// </summary>
    public partial class OptionsDialog : System.Windows.Window
    {
        private Options m_options;

        public Options Options
        {
            get { return m_options; }
            set { m_options = value; }
        }

        /// <summary>
        /// Hands the Options' own brushes to the three state buttons, so the buttons show the
        /// current colours; a null Options leaves the buttons unchanged.
        /// </summary>
        private void SetBtnColors()
        {
            if (m_options != null)
            {
                btnRunning.Foreground = m_options.RunningStateForeBrush;
                btnRunning.Background = m_options.RunningStateBrush;
                btnRun.Foreground = m_options.RunStateForeBrush;
                btnRun.Background = m_options.RunStateBrush;
                btnStopping.Foreground = m_options.StoppingStateForeBrush;
                btnStopping.Background = m_options.StoppingStateBrush;
            }
        }
        /// <summary>
        /// m_options must be set before the combo boxes are filled, because selecting a board type
        /// fires cmbBoardType_SelectionChanged, which reads m_options through FillBoardCmb.
        /// </summary>
        public OptionsDialog(Options options)
        {
            InitializeComponent();
            m_options = options;
            DataContext = m_options;
            SetBtnColors();
            FillBoardTypeCmb();
            FillBoardCmb();
            if (!string.IsNullOrEmpty(m_options.TitleTargetName))
            {
                cmbBoard.SelectedItem = m_options.TitleTargetName;
            }
            else
            {
                cmbBoard.SelectedIndex = 0;
            }
            // The text boxes are not bound, so they are filled from the Options here and read back
            // by btnOk_Click.
            fifoSizeBox.Text = m_options.FifoSize.ToString();
            fadeTimeoutBox.Text = m_options.AbortFadeTimeout.ToString();
        }

        /// <summary>
        /// Lists only the board types whose target manager is available on TitleTargetHelper, then
        /// selects the stored BoardType, or the first entry when the stored name is not listed.
        /// Exceptions are swallowed, which leaves the list as far as it got.
        /// </summary>
        private void FillBoardTypeCmb()
        {
            try
            {
                cmbBoardType.Items.Clear();
                foreach (var type in m_options.BoardTypes.Keys)
                {
                    if ((string.Compare(Options.FDExtName, type) == 0 && TitleTargetHelper.FdExtTitleTargetMgr != null)
                     || (string.Compare(Options.DVM6Name, type) == 0 && TitleTargetHelper.DvmTitleTargetMgr != null)
                     || (string.Compare(Options.VideoprocessorName, type) == 0 && TitleTargetHelper.VpTitleTargetMgr != null))
                        cmbBoardType.Items.Add(type);
                }

                // With string items and no SelectedValuePath, SelectedValue matches the item
                // itself; setting it fires SelectionChanged, which refills the board list.
                cmbBoardType.SelectedValue = m_options.BoardType;
                if (cmbBoardType.SelectedIndex == -1)
                    cmbBoardType.SelectedIndex = 0;
            }
            catch { }
        }
        /// <summary>
        /// Rebuilds the board list from the manager of the selected type: FDExt and Videoprocessor
        /// have their own managers, and any other name uses the DVM6 manager. When no type is
        /// selected, the old list is left as it is.
        /// </summary>
        private void FillBoardCmb()
        {
            try
            {
                if (cmbBoardType.SelectedValue != null)
                {
                    cmbBoard.Items.Clear();
                    string boardType = cmbBoardType.SelectedValue as string;
                    ISLTitleServerTargetMgrExt mgr = null;
                    if (string.Compare(boardType, Options.FDExtName) == 0)
                    {
                        mgr = TitleTargetHelper.FdExtTitleTargetMgr;
                    }
                    else if (string.Compare(boardType, Options.VideoprocessorName) == 0)
                    {
                        mgr = TitleTargetHelper.VpTitleTargetMgr;
                    }
                    else
                    {
                        mgr = TitleTargetHelper.DvmTitleTargetMgr;
                    }
                    if (mgr != null)
                    {
                        int count;
                        mgr.get_TargetsCount(out count);
                        for (int i = 0; i < count; i++)
                        {
                            string targetName;
                            sbyte connected;
                            mgr.get_TargetInfoByIndex(i, out targetName, out connected);
                            // Only targets the manager reports as connected (a non-zero flag) are
                            // offered; for example, with three targets of which the second is
                            // disconnected, two names are listed.
                            if (connected != 0)
                                cmbBoard.Items.Add(targetName);
                        }

                        // Reselects the stored target when it is still listed, otherwise the first
                        // listed target.
                        cmbBoard.SelectedValue = m_options.TitleTargetName;
                        if (cmbBoard.SelectedIndex == -1)
                            cmbBoard.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the manager calls are shown to the user rather than rethrown.
                System.Windows.MessageBox.Show(ex.Message, this.Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// Passes the already updated Options to TitleTargetHelper; on failure the user is told and
        /// the dialog stays open.
        /// </summary>
        private bool CheckDeviceSecurity()
        {
            if (!TitleTargetHelper.Instance.CheckDeviceSecurity(m_options))
            {
                System.Windows.MessageBox.Show("There is no registration.", this.Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Writes the board type, FIFO size, timeout and target into the Options before the
        /// registration check, so they remain changed even if the check fails and the user then
        /// cancels. When no board type is listed, the previous BoardType is kept.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (e.Handled) return;

            if (cmbBoardType.SelectedItem != null)
                m_options.BoardType = cmbBoardType.SelectedItem.ToString();
            int parsedValue;
            // Pressing Enter triggers this default button without the text box losing focus, so
            // the text boxes are checked here as on losing focus: text out of range reverts to the
            // stored value before it is parsed again.
            fifoSizeBox_LostFocus(sender, e);
            fadeTimeoutBox_LostFocus(sender, e);
            if (!int.TryParse(fifoSizeBox.Text, out parsedValue))
            {
                parsedValue = 15;
            }
            m_options.FifoSize = parsedValue;

            if (!int.TryParse(fadeTimeoutBox.Text, out parsedValue))
            {
                parsedValue = 0;
            }
            m_options.AbortFadeTimeout = parsedValue;

            // When no board is listed, the previous TitleTargetName is kept.
            if (cmbBoard.SelectedItem != null)
                m_options.TitleTargetName = cmbBoard.SelectedItem.ToString();

            // Setting DialogResult closes the modal dialog and makes ShowDialog return true.
            if (CheckDeviceSecurity())
                DialogResult = true;
        }

        /// <summary>
        /// Converts the WPF colour to a System.Drawing colour byte by byte to seed the dialog.
        /// After OK, the chosen colour is converted back and stored, which recolours the shared
        /// brush. The other five colour handlers follow the same steps for their own colour.
        /// </summary>
        private void btnRunningSelect_Click(object sender, RoutedEventArgs e)
        {
            using (ColorDialog dlg = new ColorDialog())
            {
                dlg.Color = System.Drawing.Color.FromArgb(m_options.RunningStateColor.A, m_options.RunningStateColor.R, m_options.RunningStateColor.G, m_options.RunningStateColor.B);
                dlg.ShowHelp = true;
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    m_options.RunningStateColor = System.Windows.Media.Color.FromArgb(dlg.Color.A, dlg.Color.R, dlg.Color.G, dlg.Color.B);
                    SetBtnColors();
                }
            }
        }

        private void btnRunSelect_Click(object sender, RoutedEventArgs e)
        {
            using (ColorDialog dlg = new ColorDialog())
            {
                dlg.Color = System.Drawing.Color.FromArgb(m_options.RunStateColor.A, m_options.RunStateColor.R, m_options.RunStateColor.G, m_options.RunStateColor.B);
                dlg.ShowHelp = true;
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    m_options.RunStateColor = System.Windows.Media.Color.FromArgb(dlg.Color.A, dlg.Color.R, dlg.Color.G, dlg.Color.B);
                    SetBtnColors();
                }
            }
        }

        private void btnStoppingSelect_Click(object sender, RoutedEventArgs e)
        {
            using (ColorDialog dlg = new ColorDialog())
            {
                dlg.Color = System.Drawing.Color.FromArgb(m_options.StoppingStateColor.A, m_options.StoppingStateColor.R, m_options.StoppingStateColor.G, m_options.StoppingStateColor.B);
                dlg.ShowHelp = true;
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    m_options.StoppingStateColor = System.Windows.Media.Color.FromArgb(dlg.Color.A, dlg.Color.R, dlg.Color.G, dlg.Color.B);
                    SetBtnColors();
                }
            }
        }

        private void btnRunningForeSelect_Click(object sender, RoutedEventArgs e)
        {
            using (ColorDialog dlg = new ColorDialog())
            {
                dlg.Color = System.Drawing.Color.FromArgb(m_options.RunningStateForeColor.A, m_options.RunningStateForeColor.R, m_options.RunningStateForeColor.G, m_options.RunningStateForeColor.B);
                dlg.ShowHelp = true;
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    m_options.RunningStateForeColor = Color.FromArgb(dlg.Color.A, dlg.Color.R, dlg.Color.G, dlg.Color.B);
                    SetBtnColors();
                }
            }
        }

        private void btnRunForeSelect_Click(object sender, RoutedEventArgs e)
        {
            using (ColorDialog dlg = new ColorDialog())
            {
                dlg.Color = System.Drawing.Color.FromArgb(m_options.RunStateForeColor.A, m_options.RunStateForeColor.R, m_options.RunStateForeColor.G, m_options.RunStateForeColor.B);
                dlg.ShowHelp = true;
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    m_options.RunStateForeColor = Color.FromArgb(dlg.Color.A, dlg.Color.R, dlg.Color.G, dlg.Color.B);
                    SetBtnColors();
                }
            }
        }

        private void btnStoppingForeSelect_Click(object sender, RoutedEventArgs e)
        {
            using (ColorDialog dlg = new ColorDialog())
            {
                dlg.Color = System.Drawing.Color.FromArgb(m_options.StoppingStateForeColor.A, m_options.StoppingStateForeColor.R, m_options.StoppingStateForeColor.G, m_options.StoppingStateForeColor.B);
                dlg.ShowHelp = true;
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    m_options.StoppingStateForeColor = Color.FromArgb(dlg.Color.A, dlg.Color.R, dlg.Color.G, dlg.Color.B);
                    SetBtnColors();
                }
            }
        }

        /// <summary>
        /// The new affinity is stored only when AffinityDialog returns true; cancelling it leaves
        /// the value unchanged.
        /// </summary>
        private void btnProcessorAffinity_Click(object sender, RoutedEventArgs e)
        {
            AffinityDialog dlg = new AffinityDialog();
            dlg.Owner = this;
            dlg.Affinity = m_options.Affinity;
            if (dlg.ShowDialog() == true)
            {
                m_options.Affinity = dlg.Affinity;
            }
        }

        /// <summary>
        /// Accepts only integers above 3; for example, "3" or "abc" is replaced by the stored
        /// FifoSize, while "4" stays. The stored value itself changes only in btnOk_Click.
        /// </summary>
        private void fifoSizeBox_LostFocus(object sender, RoutedEventArgs e)
        {
            int parsedValue;
            if (!int.TryParse(fifoSizeBox.Text, out parsedValue)
                || parsedValue <=3)
            {
                fifoSizeBox.Text = m_options.FifoSize.ToString();
            }
        }

        /// <summary>
        /// Accepts integers from 1 to 25; for example, "0" or "26" reverts to the stored
        /// AbortFadeTimeout, while "25" stays.
        /// </summary>
        private void fadeTimeoutBox_LostFocus(object sender, RoutedEventArgs e)
        {
            int parsedValue;
            if (!int.TryParse(fadeTimeoutBox.Text, out parsedValue)
                || parsedValue <= 0 || parsedValue > 25)
            {
                fadeTimeoutBox.Text = m_options.AbortFadeTimeout.ToString();
            }
        }

        /// <summary>
        /// Keeps the board list in step with the chosen board type.
        /// </summary>
        private void cmbBoardType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FillBoardCmb();
        }
    }
}
