namespace MellaLor.SysTray.UI
{
  using MellaLor.SysTray.BusinessLogic;

  /// <summary>
  /// SpeedbumpBox - the agent reports that a newer version is available (a "speed bump": the
  /// program still works). Like the UpdateBox, with its own texts and a closing message.
  /// </summary>
  public class SpeedbumpBox : UpdateBox
  {
    public SpeedbumpBox(SysTrayPresenter presenter, string messageTitle, string statusDescription, string updateUrl)
      : base(presenter, messageTitle, statusDescription, updateUrl,
             "DAV.SysTray.SpeedbumpBox.Title", "DAV.SysTray.SpeedBumpBox.LabelHeader", "DAV.SysTray.SpeedBumpBox.RichTextBoxUpdate",
             "DAV.SysTray.SpeedBumpBox.Message")
    {
      this.Name = "SpeedbumpBox";
    }
  }
}
