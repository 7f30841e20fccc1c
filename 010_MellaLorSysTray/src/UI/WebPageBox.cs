namespace MellaLor.SysTray.UI
{
  using System;
  using System.Drawing;
  using System.Net;
  using System.Runtime.InteropServices;
  using System.Windows.Forms;

  /// <summary>
  /// WebPageBox - the page the agent asks the tray to show (ITrayView.ShowWebPage). The page hands
  /// its result to window.external.GetValue, which closes the box with OK; closing the window
  /// cancels. Sizes follow the sign-on dialogs: 0 keeps the default size, -1 maximises.
  /// Where no browser engine can be hosted (Mono), the box shows the page's text instead and
  /// Continue closes it with OK.
  /// </summary>
  public class WebPageBox : Form
  {
    private WebBrowser webBrowser;
    private TextBox textBoxPage;
    private Button buttonContinue;

    public WebPageBox(string url, int width, int height)
    {
      this.Url = url;
      this.InitializeComponent();

      this.Size = new Size(600, Math.Min(725, Screen.PrimaryScreen.WorkingArea.Height));
      if (width == -1 || height == -1)
      {
        this.WindowState = FormWindowState.Maximized;
      }
      else if (width != 0 && height != 0)
      {
        this.Size = new Size(width, height);
      }
    }

    public string Url { get; private set; }

    /// <summary>
    /// What the page handed to external.GetValue; null when it handed nothing.
    /// </summary>
    public string Results { get; private set; }

    /// <summary>
    /// The object the page reaches as window.external.
    /// </summary>
    [ComVisible(true)]
    public class ScriptBridge
    {
      private readonly WebPageBox _box;

      public ScriptBridge(WebPageBox box)
      {
        _box = box;
      }

      public void GetValue(string value)
      {
        _box.Results = value;
        _box.DialogResult = DialogResult.OK;
        _box.Close();
      }
    }

    private void WebPageBox_Load(object sender, EventArgs e)
    {
      // Mono's WinForms has no browser engine to host (its WebBrowser stays blank): there the
      // page's text is shown instead.
      if (Type.GetType("Mono.Runtime") != null)
      {
        this.textBoxPage.Text = this.Url + Environment.NewLine + Environment.NewLine + ReadPage(this.Url);
        return;
      }

      this.webBrowser = new WebBrowser { Dock = DockStyle.Fill, ObjectForScripting = new ScriptBridge(this) };
      this.Controls.Add(this.webBrowser);
      this.webBrowser.BringToFront();
      this.textBoxPage.Visible = false;
      this.webBrowser.Navigate(this.Url);
    }

    private static string ReadPage(string url)
    {
      try
      {
        using (var client = new WebClient())
        {
          return client.DownloadString(url);
        }
      }
      catch (Exception ex)
      {
        return ex.Message;
      }
    }

    private void InitializeComponent()
    {
      this.textBoxPage = new System.Windows.Forms.TextBox();
      this.buttonContinue = new System.Windows.Forms.Button();
      this.SuspendLayout();
      //
      // textBoxPage
      //
      this.textBoxPage.Dock = System.Windows.Forms.DockStyle.Fill;
      this.textBoxPage.Multiline = true;
      this.textBoxPage.Name = "textBoxPage";
      this.textBoxPage.ReadOnly = true;
      this.textBoxPage.ScrollBars = System.Windows.Forms.ScrollBars.Both;
      this.textBoxPage.TabIndex = 0;
      //
      // buttonContinue
      //
      this.buttonContinue.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.buttonContinue.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.buttonContinue.Name = "buttonContinue";
      this.buttonContinue.Size = new System.Drawing.Size(600, 28);
      this.buttonContinue.TabIndex = 1;
      this.buttonContinue.Text = "Continue";
      this.buttonContinue.Click += (s, e) => this.Close();
      //
      // WebPageBox
      //
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.textBoxPage);
      this.Controls.Add(this.buttonContinue);
      this.Name = "WebPageBox";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.TopMost = true;
      this.Load += new System.EventHandler(this.WebPageBox_Load);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
