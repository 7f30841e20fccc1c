namespace MellaLor.SysTray.UI
{
  public partial class SysTrayForm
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
        // The icon is taken off the tray before it goes, or it lingers until the mouse passes.
        this.notifyIcon.Visible = false;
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
      this.components = new System.ComponentModel.Container();
      this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
      this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.signInToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.signOffToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      this.uploadStatusToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.openTimerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.quickBooksToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.changeUpdaterPreferencesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
      this.debugToolsStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.connectToolsStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.disconnectToolsStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.hotProdToolsStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.changeTargetEnvToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.localToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.devToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.ciToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.qaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.productionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
      this.exitSystrayToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.contextMenuStrip.SuspendLayout();
      this.SuspendLayout();
      //
      // notifyIcon
      //
      this.notifyIcon.ContextMenuStrip = this.contextMenuStrip;
      this.notifyIcon.Icon = global::MellaLor.SysTray.Properties.Resources.tray_connecting;
      this.notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseClick);
      //
      // contextMenuStrip
      //
      this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.signInToolStripMenuItem,
        this.signOffToolStripMenuItem,
        this.toolStripSeparator1,
        this.uploadStatusToolStripMenuItem,
        this.openTimerToolStripMenuItem,
        this.quickBooksToolStripMenuItem,
        this.changeUpdaterPreferencesToolStripMenuItem,
        this.toolStripSeparator2,
        this.debugToolsStripMenuItem,
        this.changeTargetEnvToolStripMenuItem,
        this.toolStripSeparator3,
        this.exitSystrayToolStripMenuItem});
      this.contextMenuStrip.Name = "contextMenuStrip";
      this.contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_Opening);
      //
      // signInToolStripMenuItem
      //
      this.signInToolStripMenuItem.Name = "signInToolStripMenuItem";
      this.signInToolStripMenuItem.Click += new System.EventHandler(this.signInToolStripMenuItem_Click);
      //
      // signOffToolStripMenuItem
      //
      this.signOffToolStripMenuItem.Name = "signOffToolStripMenuItem";
      this.signOffToolStripMenuItem.Click += new System.EventHandler(this.signOffToolStripMenuItem_Click);
      //
      // uploadStatusToolStripMenuItem
      //
      this.uploadStatusToolStripMenuItem.Name = "uploadStatusToolStripMenuItem";
      this.uploadStatusToolStripMenuItem.Click += new System.EventHandler(this.uploadStatusToolStripMenuItem_Click);
      //
      // openTimerToolStripMenuItem
      //
      this.openTimerToolStripMenuItem.Name = "openTimerToolStripMenuItem";
      this.openTimerToolStripMenuItem.Visible = false;
      this.openTimerToolStripMenuItem.Click += new System.EventHandler(this.openTimerToolStripMenuItem_Click);
      //
      // quickBooksToolStripMenuItem
      //
      this.quickBooksToolStripMenuItem.Name = "quickBooksToolStripMenuItem";
      this.quickBooksToolStripMenuItem.Visible = false;
      this.quickBooksToolStripMenuItem.Click += new System.EventHandler(this.quickBooksToolStripMenuItem_Click);
      //
      // changeUpdaterPreferencesToolStripMenuItem
      //
      this.changeUpdaterPreferencesToolStripMenuItem.Name = "changeUpdaterPreferencesToolStripMenuItem";
      this.changeUpdaterPreferencesToolStripMenuItem.Click += new System.EventHandler(this.changeUpdaterPreferencesToolStripMenuItem_Click);
      //
      // debugToolsStripMenuItem
      //
      this.debugToolsStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.connectToolsStripMenuItem,
        this.disconnectToolsStripMenuItem,
        this.hotProdToolsStripMenuItem});
      this.debugToolsStripMenuItem.Name = "debugToolsStripMenuItem";
      //
      // connectToolsStripMenuItem
      //
      this.connectToolsStripMenuItem.Name = "connectToolsStripMenuItem";
      this.connectToolsStripMenuItem.Click += new System.EventHandler(this.connectToolsStripMenuItem_Click);
      //
      // disconnectToolsStripMenuItem
      //
      this.disconnectToolsStripMenuItem.Name = "disconnectToolsStripMenuItem";
      this.disconnectToolsStripMenuItem.Click += new System.EventHandler(this.disconnectToolsStripMenuItem_Click);
      //
      // hotProdToolsStripMenuItem
      //
      this.hotProdToolsStripMenuItem.Name = "hotProdToolsStripMenuItem";
      this.hotProdToolsStripMenuItem.Tag = "HOTPROD";
      this.hotProdToolsStripMenuItem.Click += new System.EventHandler(this.targetEnvironmentToolStripMenuItem_Click);
      //
      // changeTargetEnvToolStripMenuItem
      //
      this.changeTargetEnvToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.localToolStripMenuItem,
        this.devToolStripMenuItem,
        this.ciToolStripMenuItem,
        this.qaToolStripMenuItem,
        this.productionToolStripMenuItem});
      this.changeTargetEnvToolStripMenuItem.Name = "changeTargetEnvToolStripMenuItem";
      //
      // localToolStripMenuItem
      //
      this.localToolStripMenuItem.Name = "localToolStripMenuItem";
      this.localToolStripMenuItem.Tag = "LOCAL";
      this.localToolStripMenuItem.Click += new System.EventHandler(this.targetEnvironmentToolStripMenuItem_Click);
      //
      // devToolStripMenuItem
      //
      this.devToolStripMenuItem.Name = "devToolStripMenuItem";
      this.devToolStripMenuItem.Tag = "DEV";
      this.devToolStripMenuItem.Click += new System.EventHandler(this.targetEnvironmentToolStripMenuItem_Click);
      //
      // ciToolStripMenuItem
      //
      this.ciToolStripMenuItem.Name = "ciToolStripMenuItem";
      this.ciToolStripMenuItem.Tag = "CI";
      this.ciToolStripMenuItem.Click += new System.EventHandler(this.targetEnvironmentToolStripMenuItem_Click);
      //
      // qaToolStripMenuItem
      //
      this.qaToolStripMenuItem.Name = "qaToolStripMenuItem";
      this.qaToolStripMenuItem.Tag = "QA";
      this.qaToolStripMenuItem.Click += new System.EventHandler(this.targetEnvironmentToolStripMenuItem_Click);
      //
      // productionToolStripMenuItem
      //
      this.productionToolStripMenuItem.Name = "productionToolStripMenuItem";
      this.productionToolStripMenuItem.Tag = "PROD";
      this.productionToolStripMenuItem.Click += new System.EventHandler(this.targetEnvironmentToolStripMenuItem_Click);
      //
      // exitSystrayToolStripMenuItem
      //
      this.exitSystrayToolStripMenuItem.Name = "exitSystrayToolStripMenuItem";
      this.exitSystrayToolStripMenuItem.Click += new System.EventHandler(this.exitSystrayToolStripMenuItem_Click);
      //
      // SysTrayForm
      //
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(120, 40);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.Name = "SysTrayForm";
      this.ShowInTaskbar = false;
      this.Text = "SysTrayForm";
      this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
      this.contextMenuStrip.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    #endregion

    private System.Windows.Forms.NotifyIcon notifyIcon;
    private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
    private System.Windows.Forms.ToolStripMenuItem signInToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem signOffToolStripMenuItem;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
    private System.Windows.Forms.ToolStripMenuItem uploadStatusToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem openTimerToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem quickBooksToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem changeUpdaterPreferencesToolStripMenuItem;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
    private System.Windows.Forms.ToolStripMenuItem debugToolsStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem connectToolsStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem disconnectToolsStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem hotProdToolsStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem changeTargetEnvToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem localToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem devToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem ciToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem qaToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem productionToolStripMenuItem;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
    private System.Windows.Forms.ToolStripMenuItem exitSystrayToolStripMenuItem;
  }
}
