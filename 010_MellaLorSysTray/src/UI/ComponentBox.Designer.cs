namespace MellaLor.SysTray.UI
{
  public partial class ComponentBox
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
      {
        this.components.Dispose();
      }

      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.labelHeader = new System.Windows.Forms.Label();
      this.labelSupport = new System.Windows.Forms.Label();
      this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
      this.linkLabelDetail = new System.Windows.Forms.LinkLabel();
      this.labelPotentialCauses = new System.Windows.Forms.Label();
      this.labelCause1= new System.Windows.Forms.Label();
      this.labelCause2 = new System.Windows.Forms.Label();
      this.labelCause3 = new System.Windows.Forms.Label();
      this.labelCause4 = new System.Windows.Forms.Label();
      this.labelAffectedComponents = new System.Windows.Forms.Label();
      this.flowLayoutPanel1.SuspendLayout();

      this.SuspendLayout();
      //
      // labelHeader
      //
      this.labelHeader.AutoSize = true;
      this.labelHeader.BackColor = System.Drawing.SystemColors.ControlLightLight;
      this.labelHeader.Location = new System.Drawing.Point(3, 0);
      this.labelHeader.Name = "labelHeader";
      this.labelHeader.Size = new System.Drawing.Size(294, 13);
      this.labelHeader.TabIndex = 1;
      this.labelHeader.Text = this._presenter.GetResourceByKey("DAV.SysTray.ComponentBox.LabelHeader");

      //
      // labelSupport
      //
      this.labelSupport.Anchor = (((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.labelSupport.AutoSize = true;
      this.labelSupport.BackColor = System.Drawing.SystemColors.ControlLightLight;
      this.labelSupport.Location = new System.Drawing.Point(305, 0);
      
      this.labelSupport.Name = "labelSupport";
      this.labelSupport.Padding = new System.Windows.Forms.Padding(0,10,0,5);
      this.labelSupport.Size = new System.Drawing.Size(120, 28);
      this.labelSupport.TabIndex = 6;
      this.labelSupport.Text = this._presenter.GetResourceByKey("DAV.SysTray.ConnectBox.labelSupportNumbers");


      //
      // flowLayoutPanel1
      //
      this.flowLayoutPanel1.AutoSize = true;
      this.flowLayoutPanel1.Controls.Add(this.labelHeader);
      this.flowLayoutPanel1.Controls.Add(this.linkLabelDetail);
      this.flowLayoutPanel1.Controls.Add(this.labelPotentialCauses);
      this.flowLayoutPanel1.Controls.Add(this.labelCause1);
      this.flowLayoutPanel1.Controls.Add(this.labelCause2);
      this.flowLayoutPanel1.Controls.Add(this.labelCause3);
      this.flowLayoutPanel1.Controls.Add(this.labelCause4);
      this.flowLayoutPanel1.Controls.Add(this.labelAffectedComponents);
      this.flowLayoutPanel1.Controls.Add(this.labelSupport);
      this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
      this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
      this.flowLayoutPanel1.Name = "flowLayoutPanel1";
      this.flowLayoutPanel1.Size = new System.Drawing.Size(298, 165);
      this.flowLayoutPanel1.TabIndex = 8;
      //
      //linkLabelDetail
      //
      this.linkLabelDetail.AutoSize = true;
      this.linkLabelDetail.Location = new System.Drawing.Point(3, 13);
      this.linkLabelDetail.Name = "linkLabelDetail";
      this.linkLabelDetail.Size = new System.Drawing.Size(61, 13);
      this.linkLabelDetail.TabIndex = 13;
      this.linkLabelDetail.TabStop = true;
      this.linkLabelDetail.Text =
        this._presenter.GetResourceByKey("DAV.SysTray.ComponentBox.LinkLabelMoreDetail");
      this.linkLabelDetail.LinkClicked +=
        new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
      //
      //labelPotentialCauses
      //
      this.labelPotentialCauses.AutoSize = true;
      this.labelPotentialCauses.Location = new System.Drawing.Point(3, 26);
      this.labelPotentialCauses.Name = "labelPotentialCauses";
      this.labelPotentialCauses.Size = new System.Drawing.Size(85, 13);
      this.labelPotentialCauses.TabIndex = 7;
      this.labelPotentialCauses.Text = this._presenter.GetResourceByKey("DAV.SysTray.ComponentBox.LabelPotentialCauses");
      this.labelPotentialCauses.Visible = false;
      //
      //labelCause1
      //
      this.labelCause1.AutoSize = true;
      this.labelCause1.Location = new System.Drawing.Point(3, 39);
      this.labelCause1.Name = "labelCause1";
      this.labelCause1.Size = new System.Drawing.Size(265, 26);
      this.labelCause1.TabIndex = 8;
      this.labelCause1.Text = this._presenter.GetResourceByKey("DAV.SysTray.ComponentBox.LabelCause1");
      this.labelCause1.Visible = false;
      //
      //labelCause2
      //
      this.labelCause2.AutoSize = true;
      this.labelCause2.Location = new System.Drawing.Point(3, 65);
      this.labelCause2.Name = "labelCause2";
      this.labelCause2.Size = new System.Drawing.Size(184, 13);
      this.labelCause2.TabIndex = 9;
      this.labelCause2.Text = this._presenter.GetResourceByKey("DAV.SysTray.ComponentBox.LabelCause2");
      this.labelCause2.Visible = false;
      //
      //labelCause3
      //
      this.labelCause3.AutoSize = true;
      this.labelCause3.Location = new System.Drawing.Point(3, 78);
      this.labelCause3.Name = "labelCause3";
      this.labelCause3.Size = new System.Drawing.Size(296, 26);
      this.labelCause3.TabIndex = 10;
      this.labelCause3.Text = this._presenter.GetResourceByKey("DAV.SysTray.ComponentBox.LabelCause3");
      this.labelCause3.Visible = false;
      //
      //labelCause4
      //
      this.labelCause4.Location = new System.Drawing.Point(3, 104);
      this.labelCause4.Name = "labelCause4";
      this.labelCause4.Size = new System.Drawing.Size(296, 26);
      this.labelCause4.TabIndex = 11;
      this.labelCause4.Text = this._presenter.GetResourceByKey("DAV.SysTray.ComponentBox.LabelCause4");
      this.labelCause4.Visible = false;
      //
      //labelAffectedComponents
      //
      this.labelAffectedComponents.AutoSize = true;
      this.labelAffectedComponents.Location = new System.Drawing.Point(3, 130);
      this.labelAffectedComponents.Name = "labelAffectedComponents";
      this.labelAffectedComponents.Size = new System.Drawing.Size(112, 13);
      this.labelAffectedComponents.TabIndex = 12;
      this.labelAffectedComponents.Text = this._presenter.GetResourceByKey("DAV.SysTray.ComponentBox.LabelAffectedComponents");
      this.labelAffectedComponents.Visible = false;
      
      // ComponentBox

      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.AutoSize = true;
      this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.BackColor = System.Drawing.Color.White;
      this.ClientSize = new System.Drawing.Size(298, 165);
      this.Controls.Add(this.flowLayoutPanel1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
      this.MaximizeBox = false;
      this.Name = "ComponentBox";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
      this.Text = this._presenter.GetResourceByKey("DAV.SysTray.ComponentBox.Title");
      this.flowLayoutPanel1.ResumeLayout(false);
      this.flowLayoutPanel1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.Label labelHeader;
    private System.Windows.Forms.Label labelSupport;
    private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
    private System.Windows.Forms.Label labelPotentialCauses;
    private System.Windows.Forms.Label labelCause1;
    private System.Windows.Forms.Label labelCause2;
    private System.Windows.Forms.Label labelCause3;
    private System.Windows.Forms.Label labelCause4;
    private System.Windows.Forms.Label labelAffectedComponents;
    private System.Windows.Forms.LinkLabel linkLabelDetail;
  }
}
