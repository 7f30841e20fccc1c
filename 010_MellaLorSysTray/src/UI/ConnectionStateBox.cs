namespace MellaLor.SysTray.UI
{
  using System.Windows.Forms;
  using MellaLor.SysTray.BusinessLogic;

  /// <summary>
  /// ConnectionStateBox - the notice shown while the desktop tools are offline. It offers one
  /// command (sign in or connect); once clicked, or while the agent is connecting, it says that
  /// it is trying, and the tray closes it when the connection is back.
  /// </summary>
  public abstract class ConnectionStateBox : TrayBox
  {
    protected readonly SysTrayPresenter _presenter;

    protected ConnectionStateBox(SysTrayPresenter presenter)
    {
      _presenter = presenter;
      this.linkLabelAction.LinkClicked += this.linkLabelAction_LinkClicked;
    }

    /// <summary>
    /// True while the box waits for the command it sent (or for a connection under way).
    /// </summary>
    public bool IsTrying { get; private set; }

    public void ShowOffline()
    {
      this.IsTrying = false;
      this.ApplyTexts(false);
      this.linkLabelAction.Enabled = true;
    }

    public void ShowTrying()
    {
      this.IsTrying = true;
      this.ApplyTexts(true);
      this.linkLabelAction.Enabled = false;
    }

    /// <summary>
    /// Puts the translated texts of the offline or the trying state on the box.
    /// </summary>
    protected abstract void ApplyTexts(bool trying);

    protected abstract void SendCommand();

    private void linkLabelAction_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // A second click while the first command is under way sends nothing.
      if (this.IsTrying)
      {
        return;
      }

      this.ShowTrying();
      this.SendCommand();
    }
  }
}
