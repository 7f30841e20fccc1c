namespace MellaLor.SysTray.UI
{
  using MellaLor.SysTray.BusinessLogic;

  /// <summary>
  /// ConnectBox - shown when the connection dropped while the user is signed on; its link asks
  /// the agent to connect again.
  /// </summary>
  public class ConnectBox : ConnectionStateBox
  {
    public ConnectBox(SysTrayPresenter presenter)
      : base(presenter)
    {
      this.Name = "ConnectBox";
      this.ShowOffline();
    }

    protected override void ApplyTexts(bool trying)
    {
      this.SetTexts(
        _presenter.GetResourceByKey(trying ? "DAV.SysTray.ConnectBox.TitleTryingToConnect" : "DAV.SysTray.ConnectBox.TitleNotSignedIn"),
        _presenter.GetResourceByKey("DAV.SysTray.ConnectBox.LabelHeader"),
        null,
        _presenter.GetResourceByKey(trying ? "DAV.SysTray.ConnectBox.LinkConnectTryingToConnect" : "DAV.SysTray.ConnectBox.LinkConnectNotConnected"),
        _presenter.GetResourceByKey("DAV.SysTray.ConnectBox.labelSupportNumbers") + "\n" + MellaLor.Utilities.UI.UserMessages.SupportParagragh);
    }

    protected override void SendCommand()
    {
      _presenter.SendConnectMessage();
    }
  }
}
