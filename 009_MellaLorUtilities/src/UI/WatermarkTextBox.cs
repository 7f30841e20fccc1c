using System;
using System.Drawing;
using System.Windows.Forms;

namespace MellaLor.Utilities.UI
{
    /// <summary>
    /// A text box that shows a grey hint (WatermarkText) while it holds no input of its own. The
    /// hint goes away with RemoveWatermak and comes back when the box loses focus empty.
    /// </summary>
    public class WatermarkTextBox : TextBox
    {
        private readonly Color _textColor = SystemColors.WindowText;

        public bool WatermarkActive { get; set; }

        public string WatermarkText { get; set; }

        /// <summary>Clears the hint so the user's text is shown in the normal colour.</summary>
        public void RemoveWatermak()
        {
            if (!WatermarkActive)
                return;
            WatermarkActive = false;
            Text = string.Empty;
            ForeColor = _textColor;
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            if (!WatermarkActive && string.IsNullOrEmpty(Text) && !string.IsNullOrEmpty(WatermarkText))
            {
                WatermarkActive = true;
                Text = WatermarkText;
                ForeColor = Color.Gray;
            }
        }
    }
}
