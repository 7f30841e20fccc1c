using System;
using System.Linq;
using System.Windows.Forms;

namespace MellaLor.SysTray.UI
{
    /// <summary>
    /// A titled list of rows; a click on the title folds the rows away and back. The rows keep the
    /// order in which they were added and take the section's width.
    /// </summary>
    public class CollapsibleSection : UserControl
    {
        private const string ExpandedGlyph = "\u25BC ";
        private const string CollapsedGlyph = "\u25BA ";

        private Label labelHeader;
        private FlowLayoutPanel flowLayoutPanelItems;
        private string _title = string.Empty;
        // Kept apart from the panel's Visible, which reads false while the form is hidden.
        private bool _expanded = true;

        public CollapsibleSection()
        {
            InitializeComponent();
            ShowTitle();
        }

        public string LabelTitle
        {
            get { return _title; }
            set
            {
                _title = value ?? string.Empty;
                ShowTitle();
            }
        }

        public void SetHeaderText(string text)
        {
            LabelTitle = text;
        }

        public void AddItem(Control item)
        {
            item.Width = ItemWidth();
            flowLayoutPanelItems.Controls.Add(item);
        }

        public void RemoveItem(Control item)
        {
            flowLayoutPanelItems.Controls.Remove(item);
        }

        public void Clear()
        {
            flowLayoutPanelItems.Controls.Clear();
        }

        public void EnableItems(bool enable)
        {
            foreach (Control item in flowLayoutPanelItems.Controls.Cast<Control>().ToList())
            {
                item.Enabled = enable;
            }
        }

        private int ItemWidth()
        {
            return Math.Max(50, ClientSize.Width - Padding.Horizontal - 2);
        }

        private void ShowTitle()
        {
            labelHeader.Text = (_expanded ? ExpandedGlyph : CollapsedGlyph) + _title;
        }

        private void labelHeader_Click(object sender, EventArgs e)
        {
            _expanded = !_expanded;
            flowLayoutPanelItems.Visible = _expanded;
            ShowTitle();
        }

        private void CollapsibleSection_Resize(object sender, EventArgs e)
        {
            foreach (Control item in flowLayoutPanelItems.Controls)
            {
                item.Width = ItemWidth();
            }
        }

        private void InitializeComponent()
        {
            this.labelHeader = new System.Windows.Forms.Label();
            this.flowLayoutPanelItems = new System.Windows.Forms.FlowLayoutPanel();
            this.SuspendLayout();
            //
            // labelHeader
            //
            this.labelHeader.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelHeader.Name = "labelHeader";
            this.labelHeader.Size = new System.Drawing.Size(380, 18);
            this.labelHeader.TabIndex = 0;
            this.labelHeader.UseMnemonic = false;
            this.labelHeader.Click += new System.EventHandler(this.labelHeader_Click);
            //
            // flowLayoutPanelItems
            //
            this.flowLayoutPanelItems.AutoSize = true;
            this.flowLayoutPanelItems.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanelItems.Dock = System.Windows.Forms.DockStyle.Top;
            this.flowLayoutPanelItems.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanelItems.Name = "flowLayoutPanelItems";
            this.flowLayoutPanelItems.TabIndex = 1;
            this.flowLayoutPanelItems.WrapContents = false;
            //
            // CollapsibleSection
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            // The rows dock below the header: the control added last docks first.
            this.Controls.Add(this.flowLayoutPanelItems);
            this.Controls.Add(this.labelHeader);
            this.Name = "CollapsibleSection";
            this.Size = new System.Drawing.Size(386, 32);
            this.Resize += new System.EventHandler(this.CollapsibleSection_Resize);
            this.ResumeLayout(false);
        }
    }
}
