/*
 * Dialog for choosing a preview's grid cell, span and on/off state. The caller sets the
 * properties, including the grid's row and column counts, before showing it. On load the current
 * values are copied into the inputs. OK parses them back and sets DialogResult only when every
 * check passes.
 */
using System.Windows;

namespace BraleLin
{
    public partial class PreviewOptionsDialog : Window
    {
        private int _column;
        private int _row;

        private bool _bShowPreview;

        public int Column
        {
            get { return _column; }
            set { _column = value; }
        }

        public int Row
        {
            get { return _row; }
            set { _row = value; }
        }

        public int ColumnSpan
        {
            get { return _columnSpan; }
            set { _columnSpan = value; }
        }

        public int RowSpan
        {
            get { return _rowSpan; }
            set { _rowSpan = value; }
        }

        public bool ShowPreview
        {
            get { return _bShowPreview; }
            set { _bShowPreview = value; }
        }

        public int ColumnCount
        {
            get { return _columnCount; }
            set { _columnCount = value; }
        }

        public int RowCount
        {
            get { return _rowCount; }
            set { _rowCount = value; }
        }

        /// <summary>
        /// Spans and counts start at 1, so a caller that sets none of them gets a single-cell grid;
        /// these initializers run before the constructor body despite their position.
        /// </summary>
        private int _columnSpan = 1;
        private int _rowSpan = 1;
        private int _columnCount = 1;
        private int _rowCount = 1;

        public PreviewOptionsDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each failed check focuses the offending box, marks the event handled and returns without
        /// setting DialogResult, which keeps the dialog open for correction.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // TryParse writes straight into the backing fields, so after a rejected click the
            // properties hold the values parsed so far, and 0 for the field that failed.
            if (!int.TryParse(txtBoxRow.Text, out _row))
            {
                txtBoxRow.Focus();
                e.Handled = true;
                return;
            }

            // The row must be below RowCount, e.g. with RowCount 3 the values 0 to 2 pass and 3 is
            // rejected.
            if (_row >= _rowCount)
            {
                MessageBox.Show(string.Format("Row value must to be less than {0}", _rowCount), Title, 
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                txtBoxRow.Focus();
                e.Handled = true;
                return;
            }

            if (!int.TryParse(txtBoxRowSpan.Text, out _rowSpan))
            {
                txtBoxRowSpan.Focus();
                e.Handled = true;
                return;
            }


            if (!int.TryParse(txtBoxColumn.Text, out _column))
            {
                txtBoxColumn.Focus();
                e.Handled = true;
                return;
            }

            if (_column >= _columnCount)
            {
                MessageBox.Show(string.Format("Column value must to be less than {0}", _columnCount), Title,
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                txtBoxColumn.Focus();
                e.Handled = true;
                return;
            }

            if (!int.TryParse(txtBoxColumnSpan.Text, out _columnSpan))
            {
                txtBoxColumnSpan.Focus();
                e.Handled = true;
                return;
            }

            // IsChecked is a nullable bool, so comparing with true turns the indeterminate state
            // into false.
            _bShowPreview = chckBoxUsePreview.IsChecked == true;

            // Setting DialogResult to true closes a window shown with ShowDialog and makes that
            // call return true.
            DialogResult = true;
        }

        /// <summary>
        /// Copies the current property values into the inputs, so values the caller set before
        /// showing the dialog appear as the initial text.
        /// </summary>
        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            txtBoxRow.Text = _row.ToString();
            txtBoxRowSpan.Text = _rowSpan.ToString();
            txtBoxColumn.Text = _column.ToString();
            txtBoxColumnSpan.Text = _columnSpan.ToString();

            chckBoxUsePreview.IsChecked = _bShowPreview;
        }
    }
}
