using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MellaLor.Utilities.UI;

namespace ExplorerHost
{
    /// <summary>
    /// The person at the desktop, for an unattended run: answers the dialogs the Explorer integration
    /// opens while it works (message boxes, the Send To folder picker, the move/copy question) and
    /// writes each dialog and the answer to the output. Made on the thread that runs the jobs; a
    /// Windows Forms timer finds the dialogs while they wait for an answer.
    /// </summary>
    public class User : IDisposable
    {
        private readonly TextWriter _out;
        private readonly Timer _timer;
        private readonly HashSet<Form> _answered = new HashSet<Form>();

        public User(TextWriter output)
        {
            _out = output;
            MessageBoxAnswer = "Yes";
            MoveOrCopyAnswer = "Copy";
            _timer = new Timer { Interval = 100 };
            _timer.Tick += (sender, e) => AnswerOpenDialogs();
            _timer.Start();
        }

        /// <summary>The button pressed in message boxes (Yes, No, OK, Cancel); OK where it is missing.</summary>
        public string MessageBoxAnswer { get; set; }

        /// <summary>The button pressed when asked whether to move or copy items of the product's folder (Move, Copy, Cancel).</summary>
        public string MoveOrCopyAnswer { get; set; }

        /// <summary>The folder picked in the Send To folder picker, as "product\folder\sub folder".</summary>
        public string FolderToPick { get; set; }

        /// <summary>Every dialog seen, as "caption: text".</summary>
        public List<string> Dialogs { get; } = new List<string>();

        public void Dispose()
        {
            _timer.Dispose();
        }

        private void AnswerOpenDialogs()
        {
            foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && !_answered.Contains(f)).ToArray())
            {
                _answered.Add(form);
                form.FormClosed += (sender, e) => _answered.Remove(form);

                var browse = form as BrowseDialog;
                if (browse != null)
                {
                    PickFolder(browse);
                }
                else if (form is MoveCopyCancelDialog)
                {
                    Seen(form.Text, "move or copy", MoveOrCopyAnswer);
                    Press(form, MoveOrCopyAnswer);
                }
                else
                {
                    var text = MessageText(form);
                    var button = Buttons(form).Any(b => Caption(b) == MessageBoxAnswer) ? MessageBoxAnswer : "OK";
                    Seen(form.Text, text, button);
                    Press(form, button);
                }
            }
        }

        private void PickFolder(Form dialog)
        {
            var tree = All(dialog).OfType<TreeView>().FirstOrDefault();
            var nodes = tree == null ? new List<TreeNode>() : Flatten(tree.Nodes).ToList();
            var node = nodes.FirstOrDefault(n => string.Equals(n.FullPath, FolderToPick, StringComparison.OrdinalIgnoreCase));
            Seen(dialog.Text, "folders " + string.Join(", ", nodes.Select(n => n.FullPath)), node != null ? "OK on " + node.FullPath : "Cancel");
            if (node != null)
            {
                tree.SelectedNode = node;
                Press(dialog, "OK");
            }
            else
            {
                Press(dialog, "Cancel");
            }
        }

        private void Seen(string caption, string text, string answer)
        {
            var line = caption + ": " + (text ?? string.Empty).Replace("\n", " ").Trim();
            Dialogs.Add(line);
            _out.WriteLine("dialog     {0} -> {1}", line, answer);
        }

        private static void Press(Form form, string caption)
        {
            var button = Buttons(form).FirstOrDefault(b => Caption(b) == caption);
            if (button != null)
            {
                button.PerformClick();
            }
            else
            {
                form.Close();
            }
        }

        /// <summary>A message box's text: the owner window PaMessageBox gives it carries the text too.</summary>
        private static string MessageText(Form form)
        {
            if (form.Owner != null && !string.IsNullOrEmpty(form.Owner.Text))
            {
                return form.Owner.Text;
            }

            var field = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            return field != null ? field.GetValue(form) as string : string.Empty;
        }

        private static IEnumerable<Button> Buttons(Form form)
        {
            return All(form).OfType<Button>();
        }

        private static string Caption(Button button)
        {
            return button.Text.Replace("&", string.Empty);
        }

        private static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (var grandChild in All(child))
                {
                    yield return grandChild;
                }
            }
        }

        private static IEnumerable<TreeNode> Flatten(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                yield return node;
                foreach (var child in Flatten(node.Nodes))
                {
                    yield return child;
                }
            }
        }
    }
}
