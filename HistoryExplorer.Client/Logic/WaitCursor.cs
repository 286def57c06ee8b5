using System;
using System.Windows.Forms;

namespace HistoryExplorer.Client.Logic
{
    /// <summary>
    /// Shows the wait cursor for the life of a using block and restores the previous cursor.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        private Cursor previous;

        public WaitCursor()
        {
            previous = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
        }

        public void Dispose()
        {
            Cursor.Current = previous;
        }
    }
}
