/*
 * A Grid that draws a sequential ID from a static counter when constructed; Clone copies the grid
 * placement and reuses the source's ID.
 */
using System.Windows.Controls;

namespace BraleLin
{
    public class CanvasWithID : Grid, System.ICloneable
    {
        #region private static Member

        private static int _sCanvasID = 0;

        #endregion

        #region static Property 
        public static int CanvasID
        {
            get { return _sCanvasID; }
        }
        #endregion

        private int _id = 0;

        public int ID
        {
            get { return _id; }
        }

        public CanvasWithID()
        {
            // The first instance gets 0, and every construction, clones included, advances the
            // counter.
            _id = _sCanvasID;
            _sCanvasID++;
            Margin = new System.Windows.Thickness(5);
            Focusable = false;
        }

        #region ICloneable Members

        public object Clone()
        {
            CanvasWithID ret = new CanvasWithID();
            
            // Copy Grid Settings
            SetColumn(ret, GetColumn(this));
            SetColumnSpan(ret, GetColumnSpan(this));
            SetRow(ret, GetRow(this));
            SetRowSpan(ret, GetRowSpan(this));

            // Overwriting the freshly drawn ID leaves the counter advanced but gives the clone the
            // source's ID.
            ret._id = ID;

            return ret;
        }

        #endregion
    }
}
