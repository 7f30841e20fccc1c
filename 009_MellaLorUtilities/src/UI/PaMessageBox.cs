/*
 * Shows standard Windows Forms message boxes with shared captions and icons. The warning, error
 * and info helpers fill in a default caption, buttons and icon and all pass through ShowDialog,
 * while GetResponse lets callers choose every part. Error dialogs add the product support
 * paragraph from UserMessages below the text.
 */
using System.Windows.Forms;
using MellaLor.Utilities.ElvoLix.Resources;

namespace MellaLor.Utilities.UI
{
	public class PaMessageBox
	{
		/// <summary>
		/// No extra MessageBoxOptions flags are set; every dialog shown here passes this value,
		/// so any option change applies to all of them.
		/// </summary>
		private const MessageBoxOptions DialogOptions = 0;

		/// <summary>
		/// Captions are translated once, when the class is first used, so a later language change
		/// is not picked up; the fields are public and writable, so a caller can replace them for
		/// all later dialogs.
		/// </summary>
		public static string GenericErrorCaption = ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.PaMessageBox.GenericErrorCaption");
		public static string GenericWarningCaption = ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.PaMessageBox.GenericWarningCaption");
		public static string GenericInfoCaption = ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.PaMessageBox.GenericInfoCaption");

		public static DialogResult ShowWarning(string text)
		{
			return ShowWarning(text, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
		}

		public static DialogResult ShowWarning(string text, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton)
		{
			return ShowDialog(text, GenericWarningCaption, buttons, MessageBoxIcon.Exclamation, defaultButton);
		}

		public static DialogResult ShowError(string text)
		{
			return ShowError(text, GenericErrorCaption, MessageBoxButtons.OK);
		}

		public static DialogResult ShowError(string text, MessageBoxButtons buttons)
		{
			return ShowError(text, GenericErrorCaption, buttons);
		}

		public static DialogResult ShowError(string text, string caption, MessageBoxButtons buttons)
		{
			// Example: "Upload failed" is shown as "Upload failed", a blank line, then one support
			// line per product.
			return ShowDialog(text + "\n\n" + UserMessages.SupportParagragh, caption, buttons, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
		}

		public static DialogResult ShowInfo(string text)
		{
			return ShowInfo(text, GenericInfoCaption, MessageBoxButtons.OK);
		}

		public static DialogResult ShowInfo(string text, MessageBoxButtons buttons)
		{
			return ShowInfo(text, GenericInfoCaption, buttons);
		}

		public static DialogResult ShowInfo(string text, string caption, MessageBoxButtons buttons)
		{
			return ShowDialog(text, caption, buttons, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
		}

		public static DialogResult GetResponse(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon = MessageBoxIcon.None, MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1)
		{
			return ShowDialog(text, caption, buttons, icon, defaultButton);
		}

		private static DialogResult ShowDialog(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
		{
			// A new MessageDialog, given the text and a label holding the caption, is passed as
			// the owner window of the message box and disposed once the box closes.
			using (var form = new MessageDialog())
			{
				form.Text = text;
				form.Controls.Add(new Label { Text = caption, Dock = DockStyle.Fill });
				return MessageBox.Show(form, text, caption, buttons, icon, defaultButton, DialogOptions);
			}
		}
	}
}
