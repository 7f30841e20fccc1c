/*
 * Shows a tool window listing affected components, with a link that toggles a detail view of
 * potential causes and the component list. The constructor stores the presenter, builds controls
 * whose texts come from its resources, then fills the support and component labels. Each click
 * flips the detail labels, swaps the link text and re-anchors the window to the bottom-right of
 * the primary screen's working area.
 */
namespace MellaLor.SysTray.UI
{
  using System;
  using System.Windows.Forms;
  using System.Text;
  using MellaLor.SysTray.BusinessLogic;


  /// <summary>
  /// ComponentBox - this form lists the affected components and can show the potential causes
  /// </summary>
    public partial class ComponentBox : Form
  {
    private readonly SysTrayPresenter _presenter;

    /// <summary>
    /// Initializes a new instance of the <see cref="ComponentBox"/> class.
    /// </summary>
    public ComponentBox(SysTrayPresenter presenter, String [] components)
    {
      // Must precede InitializeComponent, which reads every control text through _presenter.
      _presenter = presenter;
      this.InitializeComponent();
      // Replaces the resource text the designer set.
      this.labelSupport.Text = "\n" + MellaLor.Utilities.UI.UserMessages.SupportParagragh + "\n\n";
      StringBuilder sb = new StringBuilder();
      foreach (string comp in components)
      {
        sb.AppendLine(comp);
      }
      // Adds one line per component under the label's heading; an empty array adds only a newline.
      this.labelAffectedComponents.Text += "\n" + sb;
    }

    private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // The current link text is the toggle state; text matching neither resource leaves the form
      // unchanged.
      if (this.linkLabelDetail.Text == this._presenter.GetResourceByKey("DAV.SysTray.ComponentBox.LinkLabelMoreDetail"))
      {
        this.SuspendLayout();

        this.labelPotentialCauses.Visible = true;
        this.labelCause1.Visible = true;
        this.labelCause2.Visible = true;
        this.labelCause3.Visible = true;
        this.labelCause4.Visible = true;
        this.labelAffectedComponents.Visible = true;       
        this.linkLabelDetail.Text = this._presenter.GetResourceByKey("DAV.SysTray.ComponentBox.LinkLabelLessDetail");

        this.ResumeLayout();

        // The form auto-sizes to its visible labels, so the position follows layout; a 1920x1040
        // working area and a 298x165 form give (1622, 875).
        this.Location = new System.Drawing.Point(System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - this.Width, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height - this.Height);
      }
      else if (this.linkLabelDetail.Text == this._presenter.GetResourceByKey("DAV.SysTray.ComponentBox.LinkLabelLessDetail"))
      {
        this.SuspendLayout();

        this.labelPotentialCauses.Visible = false;
        this.labelCause1.Visible = false;
        this.labelCause2.Visible = false;
        this.labelCause3.Visible = false;
        this.labelCause4.Visible = false;
        this.labelAffectedComponents.Visible = false;
        this.linkLabelDetail.Text = this._presenter.GetResourceByKey("DAV.SysTray.ComponentBox.LinkLabelMoreDetail");

        this.ResumeLayout();
        this.Location = new System.Drawing.Point(System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - this.Width, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height - this.Height);
      }
    }
  }
}
