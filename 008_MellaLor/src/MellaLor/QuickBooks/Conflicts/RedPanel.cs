/*
 * A Panel that paints itself, filling its client area with BackColor and outlining it in red; it
 * is double-buffered and redrawn on every resize.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MellaLor.QuickBooks.Conflicts
{
    public class RedPanel : Panel
    {
        public RedPanel()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (SolidBrush b = new SolidBrush(BackColor))
            {
                e.Graphics.FillRectangle(b, ClientRectangle);
            }

            // Subtracting one from width and height keeps the right and bottom edges of the
            // outline inside the client area.
            e.Graphics.DrawRectangle(Pens.Red, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
        }
    }
}
