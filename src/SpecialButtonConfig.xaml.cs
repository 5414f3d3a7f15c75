/*
 * Dialog that lets the user bind a keyboard shortcut and a GPI input to each special button, and
 * rejects choices already taken. The caller fills SpecButtons and sets GpiMgr and ButtonsColl
 * before showing it; Window_Loaded then fills the two combo boxes and shows the first button's
 * current settings. Key presses and GPI selections are checked against both the ordinary buttons
 * in ButtonsColl and the special buttons, and each Assign button is enabled only when its choice
 * is free. Assignments are written straight into the SpecialButtonDesc objects in SpecButtons, and
 * OK applies any pending choice before closing.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using SLGPISERVERDLib;
using TitlePluginsInterfaces;


namespace BraleLin
{
    /// <summary>
    /// Interaction logic for SpecialButtonConfig.xaml
    /// </summary>
    public partial class SpecialButtonConfig : Window
    {
        /// <summary>
        /// Read only while the GPI combo is filled on load; if it is null the GPI list stays empty,
        /// without even the None entry.
        /// </summary>
        public SLGPIMgr GpiMgr
        {
            get { return m_gpiMgr; }
            set { m_gpiMgr = value; }
        }
        SLGPIMgr m_gpiMgr;

        /// <summary>
        /// Must be set before any key is pressed in the shortcut box, because the clash checks
        /// enumerate it and a foreach over null throws.
        /// </summary>
        public ObservableCollection<ButtonInfo> ButtonsColl
        {
            get { return m_buttonsColl; }
            set { m_buttonsColl = value; }
        }
        ObservableCollection<ButtonInfo> m_buttonsColl;

        /// <summary>
        /// The caller adds the descriptors before showing the dialog; they are edited in place, not
        /// copied.
        /// </summary>
        public List<SpecialButtonDesc> SpecButtons
        {
            get { return m_specButtons; }
        }
        List<SpecialButtonDesc> m_specButtons = new List<SpecialButtonDesc>();

        public List<ShortCutKey> NotAssignableKeyLst
        {
            get { return m_notAssignableKeyLst; }
        }
        List<ShortCutKey> m_notAssignableKeyLst = new List<ShortCutKey>();

        /// <summary>
        /// Delete and Ctrl+X, C, V and A are reserved, and the shortcut box ignores key presses
        /// matching them.
        /// </summary>
        public SpecialButtonConfig()
        {
            InitializeComponent();
            m_notAssignableKeyLst.Add(new ShortCutKey(Key.Delete, ModifierKeys.None));
            m_notAssignableKeyLst.Add(new ShortCutKey(Key.X, ModifierKeys.Control));
            m_notAssignableKeyLst.Add(new ShortCutKey(Key.C, ModifierKeys.Control));
            m_notAssignableKeyLst.Add(new ShortCutKey(Key.V, ModifierKeys.Control));
            m_notAssignableKeyLst.Add(new ShortCutKey(Key.A, ModifierKeys.Control));
        }

        void FillGPICmb()
        {
            cmbGPIButton.Items.Clear();
            if (m_gpiMgr != null)
            {
                // Any failure from the GPI manager is swallowed, leaving whatever names were added
                // before it.
                try
                {
                    // None goes first so that a button's GPI can be unbound; GPIs with an empty
                    // name are skipped.
                    cmbGPIButton.Items.Add(SpecialButtonDesc.EmptyString);
                    int nCount;
                    m_gpiMgr.GetCountOfGPIs(out nCount);
                    for (int i = 0; i < nCount; i++)
                    {
                        string sName;
                        CGPITypes gpiType;
                        int nChannel;
                        m_gpiMgr.GetGPIInfoByIndex(i, out sName, out gpiType, out nChannel);
                        if (!String.IsNullOrEmpty(sName))
                            cmbGPIButton.Items.Add(sName);
                    }
                }
                catch
                {
                }
            }
        }

        void FillSpecBtnCmb()
        {
            cmbButton.Items.Clear();
            foreach (SpecialButtonDesc specButton in m_specButtons)
            {
                cmbButton.Items.Add(specButton);
            }
            // Selects the first descriptor so ChangeCurrentButton has a button to show.
            cmbButton.SelectedIndex = 0;
        }

        /// <summary>
        /// Reports which button already uses key, or null. Among ordinary buttons the last match
        /// wins because that loop doesn't stop, but a matching special button overrides it; the
        /// button being edited is included, so its own shortcut reports its own name.
        /// </summary>
        void ContainsShortCut(ShortCutKey key, out String btnText)
        {
            btnText = null;
            foreach (ButtonInfo btnInfo in m_buttonsColl)
            {
                if (btnInfo != null && btnInfo.ShortCut == key)
                {
                    btnText = btnInfo.Button.Content.ToString();
                }
            }
            foreach (SpecialButtonDesc specButton in m_specButtons)
            {
                if (specButton.ShortCut == key)
                {
                    btnText = specButton.Name;
                    break;
                }
            }
        }

        /// <summary>
        /// Works like ContainsShortCut, except that an empty name matches nothing, the first
        /// ordinary button found returns at once, and the special-button comparison ignores case
        /// while the ordinary one doesn't.
        /// </summary>
        void ContainsGPIButton(String gpiName, out String btnText)
        {
            btnText = null;
            if (!String.IsNullOrEmpty(gpiName))
            {
                foreach (ButtonInfo btnInfo in m_buttonsColl)
                {
                    if (btnInfo != null && String.Compare(btnInfo.GpiButtonName, gpiName) == 0)
                    {
                        btnText = btnInfo.Button.Content.ToString();
                        return;
                    }
                }
                foreach (SpecialButtonDesc specButton in m_specButtons)
                {
                    if (String.Compare(specButton.GPIButton, gpiName, true) == 0)
                    {
                        btnText = specButton.Name;
                        break;
                    }
                }
            }
        }

        private void txtShortCut_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Backspace alone clears the pending shortcut, and the null DataContext makes Assign
            // remove the button's shortcut.
            if (e.Key == Key.Back && Keyboard.Modifiers == ModifierKeys.None)
            {
                txtShortCut.Text = "";
                btnAssign.IsEnabled = true;
                txtShortCut.DataContext = null;
            }
            else
            {
                // A modifier pressed by itself is ignored, so Ctrl+Shift+F is captured only when F
                // arrives with the modifiers held.
                if (e.Key != Key.LeftAlt && e.Key != Key.RightAlt &&
                    e.SystemKey != Key.LeftAlt && e.SystemKey != Key.RightAlt &&
                    e.Key != Key.LeftCtrl && e.Key != Key.RightCtrl &&
                    e.SystemKey != Key.LeftCtrl && e.SystemKey != Key.RightCtrl &&
                    e.Key != Key.LeftShift && e.Key != Key.RightShift &&
                    e.SystemKey != Key.LeftShift && e.SystemKey != Key.RightShift)
                {
                    ShortCutKey curShortCutKey = null;
                    // With Alt held, WPF reports Key.System and puts the real key in SystemKey, so
                    // Alt+F4 is stored as F4 with the Alt modifier.
                    if (e.Key == Key.System)
                    {
                        curShortCutKey = new ShortCutKey(e.SystemKey, Keyboard.Modifiers);
                    }
                    else
                    {
                        curShortCutKey = new ShortCutKey(e.Key, Keyboard.Modifiers);
                    }

                    // A reserved combination is dropped silently, leaving the previous text and
                    // pending shortcut unchanged.
                    if (!NotAssignableKeyLst.Contains(curShortCutKey))
                    {
                        txtShortCut.Text = curShortCutKey.ToString();
                        // The pending ShortCutKey is held in DataContext until btnAssign_Click
                        // reads it.
                        txtShortCut.DataContext = curShortCutKey;
                        string btnText;
                        ContainsShortCut(curShortCutKey, out btnText);
                        if (String.IsNullOrEmpty(btnText))
                        {
                            txtShortCutUsed.Text = "";
                            btnAssign.IsEnabled = true;
                        }
                        else
                        {
                            txtShortCutUsed.Text = btnText;
                            btnAssign.IsEnabled = false;
                        }
                    }
                    
                }
            }
            // Marking every key handled keeps the text box from inserting typed characters, so
            // only this code sets its text.
            e.Handled = true;
        }

        /// <summary>
        /// Shows the selected descriptor's current shortcut and GPI. Assign starts disabled because
        /// nothing new has been pressed yet, and selecting the GPI name in the combo may raise
        /// cmbGPIButton_SelectionChanged, which refreshes the GPI state.
        /// </summary>
        void ChangeCurrentButton()
        {
            if (cmbButton.SelectedItem != null)
            {
                SpecialButtonDesc specButton = cmbButton.SelectedItem as SpecialButtonDesc;
                if (specButton != null)
                {
                    txtShortCut.Text = specButton.ShortCut != null ? specButton.ShortCut.ToString() : "";
                    txtShortCutUsed.Text = specButton.ShortCut != null ? specButton.Name : "";
                    btnAssign.IsEnabled = false;
                    txtShortCut.DataContext = specButton.ShortCut;
                }
                txtCurrentShortCut.Text = (specButton != null && specButton.ShortCut != null) ? specButton.ShortCut.ToString() : "";
                cmbGPIButton.SelectedItem = specButton != null ? specButton.GPIButton : SpecialButtonDesc.EmptyString;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Order matters: the GPI combo must be filled before ChangeCurrentButton selects the
            // button's GPI name in it.
            FillSpecBtnCmb();
            FillGPICmb();
            ChangeCurrentButton();
        }

        private void cmbButton_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ChangeCurrentButton();
        }

        private void cmbGPIButton_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbGPIButton.SelectedItem != null)
            {
                // Choosing None is allowed only when it changes something: Assign is enabled only
                // if the button's current GPI, compared without case, is not None.
                if (String.Compare(cmbGPIButton.SelectedItem.ToString(), SpecialButtonDesc.EmptyString, true) == 0)
                {
                    txtGPIButtonUsed.Text = "";
                    if (cmbButton.SelectedItem != null)
                    {
                        SpecialButtonDesc specBtn = cmbButton.SelectedItem as SpecialButtonDesc;
                        if (specBtn != null)
                        {
                            btnAssignGPI.IsEnabled = String.Compare(specBtn.GPIButton, cmbGPIButton.SelectedItem.ToString(), true) != 0;
                        }
                    }
                }
                else
                {
                    String btnText;
                    // A GPI already used by another button, or by this one, disables Assign and
                    // shows that button's name.
                    ContainsGPIButton(cmbGPIButton.SelectedItem.ToString(), out btnText);
                    if (String.IsNullOrEmpty(btnText))
                    {
                        txtGPIButtonUsed.Text = "";
                        btnAssignGPI.IsEnabled = true;
                    }
                    else
                    {
                        txtGPIButtonUsed.Text = btnText;
                        btnAssignGPI.IsEnabled = false;
                    }
                }
            }
            else
            {
                // With no selection Assign stays enabled, but btnAssignGPI_Click then does nothing
                // because it needs a selected item.
                txtGPIButtonUsed.Text = "";
                btnAssignGPI.IsEnabled = true;
            }
        }

        private void btnAssign_Click(object sender, RoutedEventArgs e)
        {
            // The IsEnabled check matters because btnOk_Click calls this directly, and a disabled
            // Assign means the pending shortcut is taken or already applied.
            if (cmbButton.SelectedItem != null && btnAssign.IsEnabled)
            {
                SpecialButtonDesc specButton = cmbButton.SelectedItem as SpecialButtonDesc;
                if (specButton != null)
                {
                    // A null DataContext, left by Backspace, clears the button's shortcut.
                    specButton.ShortCut = txtShortCut.DataContext as ShortCutKey;
                    txtCurrentShortCut.Text = specButton.ShortCut != null ? specButton.ShortCut.ToString() : "";
                    txtShortCutUsed.Text = specButton.ShortCut != null ? specButton.Name : "";
                    btnAssign.IsEnabled = false;
                }
            }
        }

        private void btnAssignGPI_Click(object sender, RoutedEventArgs e)
        {
            if (cmbGPIButton.SelectedItem != null && btnAssignGPI.IsEnabled)
            {
                SpecialButtonDesc specButton = cmbButton.SelectedItem as SpecialButtonDesc;
                if (specButton != null)
                {
                    specButton.GPIButton = cmbGPIButton.SelectedItem != null ? cmbGPIButton.SelectedItem.ToString() : "";
                    // Shows the button's own name as the GPI's user, unless the GPI was set to
                    // None.
                    txtGPIButtonUsed.Text = (specButton.GPIButton != "" && String.Compare(specButton.GPIButton, SpecialButtonDesc.EmptyString) != 0) ? specButton.Name : "";
                    btnAssignGPI.IsEnabled = false;
                }
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Pending shortcut and GPI choices are applied as if their Assign buttons had been
            // clicked, and the enabled checks inside skip choices that are taken or already
            // applied.
            btnAssignGPI_Click(sender, e);
            btnAssign_Click(sender, e);
            // If a handler marked the event handled, the dialog stays open.
            if (e.Handled)
                return;
			DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

    }
}
