using System;
using System.Windows.Forms;

namespace MellaLor.Utilities.UI
{
    /// <summary>
    /// using (AutoCursor.WaitCursor()) { ... } shows a busy cursor for the block and puts the previous
    /// cursor back when it ends.
    /// </summary>
    public sealed class AutoCursor : IDisposable
    {
        private readonly Cursor _previous;

        private AutoCursor(Cursor cursor)
        {
            _previous = Cursor.Current;
            Cursor.Current = cursor;
        }

        public static AutoCursor WaitCursor()
        {
            return new AutoCursor(Cursors.WaitCursor);
        }

        public static AutoCursor AppStartingCursor()
        {
            return new AutoCursor(Cursors.AppStarting);
        }

        public void Dispose()
        {
            Cursor.Current = _previous;
        }
    }
}
