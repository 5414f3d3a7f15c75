/*
 * Numbers every button from a shared counter so buttons can be told apart by ID. Each new button
 * gets the next number, starting at 0, and a clone takes over its source's ID.
 */
using System.Windows;
using System.Windows.Controls;

namespace BraleLin
{
    public class ButtonWithID : Button, System.ICloneable
    {
        #region private static Member

        private static int _sButtonID = 0;

        #endregion

        #region static Property
        /// <summary>
        /// The number the next button will get.
        /// </summary>
        public static int ButtonID
        {
            get { return _sButtonID; }
        }
        #endregion

        private int _id = 0;

        public int ID
        {
            get { return _id; }
        }

        public Visibility Visible
        {
            get { return Visibility; }
            set { Visibility = value; }
        }

        public ButtonWithID()
        {
            _id = _sButtonID;
            _sButtonID++;
            Margin = new Thickness(5);
            Focusable = false;
        }

        #region ICloneable Members

        public object Clone()
        {
            ButtonWithID ret = new ButtonWithID();

            // Copy Grid Settings
            Grid.SetColumn(ret, Grid.GetColumn(this));
            Grid.SetColumnSpan(ret, Grid.GetColumnSpan(this));
            Grid.SetRow(ret, Grid.GetRow(this));
            Grid.SetRowSpan(ret, Grid.GetRowSpan(this));

            ret.Content = Content;
            // Set after the constructor has run, so the clone still uses up a counter value and
            // then drops it.
            ret._id = ID;

            return ret;
        }

        #endregion
    }
}
