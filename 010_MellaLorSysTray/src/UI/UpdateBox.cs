namespace MellaLor.SysTray.UI
{
  using System;
  using System.Windows.Forms;
  using MellaLor.SysTray.BusinessLogic;
  using MellaLor.Utilities;

  /// <summary>
  /// UpdateBox - the agent reports that this version must be updated; the link opens the update
  /// page. The agent's title and description are shown; the translated texts stand in when it
  /// sent none.
  /// </summary>
  public class UpdateBox : TrayBox
  {
    public UpdateBox(SysTrayPresenter presenter, string messageTitle, string statusDescription, string updateUrl)
      : this(presenter, messageTitle, statusDescription, updateUrl,
             "DAV.SysTray.UpdateBox.Title", "DAV.SysTray.UpdateBox.LabelHeader", "DAV.SysTray.UpdateBox.RichTextBoxUpdate", null)
    {
      this.Name = "UpdateBox";
    }

    protected UpdateBox(SysTrayPresenter presenter, string messageTitle, string statusDescription, string updateUrl,
                        string titleKey, string headerKey, string textKey, string footerKey)
    {
      this.UpdateUrl = updateUrl;
      this.SetTexts(
        string.IsNullOrEmpty(messageTitle) ? presenter.GetResourceByKey(titleKey) : messageTitle,
        presenter.GetResourceByKey(headerKey),
        string.IsNullOrEmpty(statusDescription) ? presenter.GetResourceByKey(textKey) : statusDescription,
        presenter.GetResourceByKey("DAV.SysTray.Common.UpdateLink"),
        footerKey == null ? null : presenter.GetResourceByKey(footerKey));
      this.linkLabelAction.Visible = !string.IsNullOrEmpty(updateUrl);
      this.linkLabelAction.LinkClicked += this.linkLabelAction_LinkClicked;
    }

    public string UpdateUrl { get; private set; }

    private void linkLabelAction_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      try
      {
        CommonUtils.LaunchBrowser(this.UpdateUrl);
      }
      catch (Exception ex)
      {
        Context.Current.Logger.Error("The update page could not be opened.", ex);
      }
    }
  }
}
