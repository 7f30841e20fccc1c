namespace MellaLor.SysTray.UI
{
  using System.Drawing;
  using System.Windows.Forms;

  /// <summary>
  /// TrayBox - the small notice that the sign-in, connect, update and speed-bump boxes share: a
  /// header, an optional text, a link and an optional footer, shown at the bottom right of the
  /// primary screen like the ComponentBox.
  /// </summary>
  public class TrayBox : Form
  {
    protected Label labelHeader;
    protected RichTextBox richTextBoxText;
    protected LinkLabel linkLabelAction;
    protected Label labelFooter;
    private FlowLayoutPanel flowLayoutPanel1;

    public TrayBox()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// Shows the box, or brings it forward when it is open already.
    /// </summary>
    public void ShowAtCorner()
    {
      if (!this.Visible)
      {
        this.Show();
      }

      this.PlaceAtCorner();
      this.Activate();
    }

    protected void PlaceAtCorner()
    {
      Rectangle area = Screen.PrimaryScreen.WorkingArea;
      this.Location = new Point(area.Right - this.Width, area.Bottom - this.Height);
    }

    /// <summary>
    /// An empty text hides its control, so a box without a text or footer stays small.
    /// </summary>
    protected void SetTexts(string title, string header, string text, string link, string footer)
    {
      this.SuspendLayout();
      this.Text = title;
      this.labelHeader.Text = header;
      this.richTextBoxText.Text = text;
      this.richTextBoxText.Visible = !string.IsNullOrEmpty(text);
      this.linkLabelAction.Text = link;
      this.labelFooter.Text = footer;
      this.labelFooter.Visible = !string.IsNullOrEmpty(footer);
      this.ResumeLayout();
      if (this.Visible)
      {
        this.PlaceAtCorner();
      }
    }

    private void InitializeComponent()
    {
      this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
      this.labelHeader = new System.Windows.Forms.Label();
      this.richTextBoxText = new System.Windows.Forms.RichTextBox();
      this.linkLabelAction = new System.Windows.Forms.LinkLabel();
      this.labelFooter = new System.Windows.Forms.Label();
      this.flowLayoutPanel1.SuspendLayout();
      this.SuspendLayout();
      //
      // flowLayoutPanel1
      //
      this.flowLayoutPanel1.AutoSize = true;
      this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.flowLayoutPanel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
      this.flowLayoutPanel1.Controls.Add(this.labelHeader);
      this.flowLayoutPanel1.Controls.Add(this.richTextBoxText);
      this.flowLayoutPanel1.Controls.Add(this.linkLabelAction);
      this.flowLayoutPanel1.Controls.Add(this.labelFooter);
      this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
      this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
      this.flowLayoutPanel1.Name = "flowLayoutPanel1";
      this.flowLayoutPanel1.Padding = new System.Windows.Forms.Padding(6);
      this.flowLayoutPanel1.TabIndex = 0;
      this.flowLayoutPanel1.WrapContents = false;
      //
      // labelHeader
      //
      this.labelHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
      this.labelHeader.Name = "labelHeader";
      this.labelHeader.Size = new System.Drawing.Size(286, 20);
      this.labelHeader.TabIndex = 0;
      this.labelHeader.UseMnemonic = false;
      //
      // richTextBoxText
      //
      this.richTextBoxText.BackColor = System.Drawing.SystemColors.ControlLightLight;
      this.richTextBoxText.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.richTextBoxText.Name = "richTextBoxText";
      this.richTextBoxText.ReadOnly = true;
      this.richTextBoxText.Size = new System.Drawing.Size(286, 60);
      this.richTextBoxText.TabIndex = 1;
      this.richTextBoxText.TabStop = false;
      //
      // linkLabelAction
      //
      this.linkLabelAction.AutoSize = true;
      this.linkLabelAction.Name = "linkLabelAction";
      this.linkLabelAction.TabIndex = 2;
      this.linkLabelAction.TabStop = true;
      this.linkLabelAction.UseMnemonic = false;
      //
      // labelFooter
      //
      this.labelFooter.Name = "labelFooter";
      this.labelFooter.Size = new System.Drawing.Size(286, 30);
      this.labelFooter.TabIndex = 3;
      this.labelFooter.UseMnemonic = false;
      //
      // TrayBox
      //
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.AutoSize = true;
      this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.BackColor = System.Drawing.Color.White;
      this.Controls.Add(this.flowLayoutPanel1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "TrayBox";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
      this.TopMost = true;
      this.flowLayoutPanel1.ResumeLayout(false);
      this.flowLayoutPanel1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
