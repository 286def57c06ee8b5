using System.Drawing;
using System.Windows.Forms;

namespace HistoryExplorer.Client.Controls
{
    /// <summary>
    /// A double-buffered ListView ("No Flicker") that can show one row as marked, the row whose
    /// version the mouse is over in the timeline. The mark is a back colour, so it does not touch
    /// the selection.
    /// </summary>
    public class ListViewNF : ListView
    {
        private static readonly Color markedColor = Color.FromArgb(214, 235, 199);
        private ListViewItem markedItem;

        public ListViewNF()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        }

        /// <summary>
        /// Unmarks the previous row first. Setting the back colour repaints the row.
        /// </summary>
        public void SetMarkedItem(ListViewItem item)
        {
            if (item == markedItem)
                return;

            ClearMarkedItem();
            markedItem = item;
            if (item != null && item.ListView == this)
                item.BackColor = markedColor;
        }

        /// <summary>
        /// A marked row that was removed from the list meanwhile is only forgotten.
        /// </summary>
        public void ClearMarkedItem()
        {
            if (markedItem != null && markedItem.ListView == this)
                markedItem.BackColor = Color.Empty;
            markedItem = null;
        }
    }
}
