/*
 * Lets the user tick processors and turns the ticks into a bit mask. Window_Loaded builds one
 * check box per processor from the current Affinity, so Affinity must be set before the window
 * loads. btnOk_Click rebuilds the mask from the boxes and closes with a true result only when at
 * least one box is ticked.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BraleLin
{
    /// <summary>
    /// Chooses the processors the program runs on: Affinity is a mask with one bit per processor.
    /// </summary>
    public partial class AffinityDialog : Window
    {
        private int _affinity = 1;

        public int Affinity
        {
            get { return _affinity; }
            set { _affinity = value; }
        }

        public AffinityDialog()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            processorsPanel.Children.Clear();
            // At most 31 boxes are made, bits 0 to 30, so 1 << i stays positive in an int. With 4
            // processors and a mask of 5, CPU 0 and CPU 2 start ticked.
            for (int i = 0; i < Math.Min(Environment.ProcessorCount, 31); i++)
            {
                processorsPanel.Children.Add(new CheckBox
                {
                    Content = string.Format("CPU {0}", i),
                    Margin = new Thickness(4),
                    IsChecked = (_affinity & (1 << i)) != 0
                });
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // A box's index in the panel is its bit, so ticked CPU 0 and CPU 3 give 1 | 8 = 9.
            int affinity = processorsPanel.Children.OfType<CheckBox>()
                .Select((c, i) => c.IsChecked == true ? 1 << i : 0)
                .Aggregate(0, (mask, bit) => mask | bit);
            // A zero mask keeps the dialog open and leaves the old Affinity untouched.
            if (affinity == 0)
            {
                MessageBox.Show("Choose at least one processor.", Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            _affinity = affinity;
            DialogResult = true;
        }
    }
}
