namespace MellaLor.SysTray.UI
{
  using MellaLor.SysTray.BusinessLogic;

  /// <summary>
  /// SignInBox - shown when the user has signed off; its link signs on again.
  /// </summary>
  public class SignInBox : ConnectionStateBox
  {
    public SignInBox(SysTrayPresenter presenter)
      : base(presenter)
    {
      this.Name = "SignInBox";
      this.ShowOffline();
    }

    protected override void ApplyTexts(bool trying)
    {
      this.SetTexts(
        _presenter.GetResourceByKey(trying ? "DAV.SysTray.SignInBox.TitleSigningOn" : "DAV.SysTray.SignInBox.TitleNotSignedIn"),
        _presenter.GetResourceByKey("DAV.SysTray.SignInBox.LabelHeader"),
        null,
        _presenter.GetResourceByKey(trying ? "DAV.SysTray.SignInBox.LinkSignInSigningOn" : "DAV.SysTray.SignInBox.LinkSignInNotSignedIn"),
        null);
    }

    protected override void SendCommand()
    {
      _presenter.SendSignOnCommand();
    }
  }
}
