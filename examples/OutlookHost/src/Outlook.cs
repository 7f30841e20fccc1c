using System;
using System.IO;
using System.Linq;
using System.Threading;
using MellaLor.Outlook2007;
using MellaLor.Outlook2007.BusinessLogic;
using Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    /// <summary>
    /// Outlook's part, over the in-memory Outlook: starts the add-in as Outlook does on start-up and
    /// does what a user does in Outlook (show a folder, drop a mail into a folder, add or change a
    /// contact, select a mail, send one), each of which raises the Outlook event the add-in answers.
    /// Every step is printed.
    /// </summary>
    public class Outlook
    {
        private readonly TextWriter _output;

        public Outlook(TextWriter output)
        {
            _output = output;
            Application = new Application();
        }

        public Application Application { get; private set; }

        public ThisAddIn AddIn { get; private set; }

        public Explorer Explorer
        {
            get { return Application.ActiveExplorer(); }
        }

        /// <summary>Loads the add-in: Outlook calls its start-up.</summary>
        public void Start()
        {
            AddIn = new ThisAddIn(Application);
            AddIn.ThisAddIn_Startup(Application, EventArgs.Empty);
            AddIn.Presenter.OnUploadStatusChanged += (local, web, status, action, source, destination) =>
                _output.WriteLine("[upload] {0} -> {1}: {2}", Path.GetFileName(local), web, status);
            AddIn.Presenter.OnConnectionChanged += status => _output.WriteLine("[connection] {0}", status);
            _output.WriteLine("[start] the add-in is loaded; stores: {0}", string.Join(", ", Application.Session.Folders.Select(f => f.Name)));
        }

        public void Stop()
        {
            AddIn.ThisAddIn_Shutdown(Application, EventArgs.Empty);
        }

        /// <summary>Waits until the add-in is connected and the product's stores carry their online names.</summary>
        public bool WaitForConnection(TimeSpan wait)
        {
            var until = DateTime.Now + wait;
            while (DateTime.Now < until)
            {
                if (AddIn.Presenter.IsConnected && Application.Session.Folders.All(f => !f.Name.EndsWith(Presenter.OfflineSuffix)))
                {
                    Thread.Sleep(500);
                    return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }

        /// <summary>The folder at "\\Store\A\B", or null.</summary>
        public MAPIFolder Folder(string path)
        {
            var names = path.TrimStart('\\').Split('\\');
            var folder = Application.Session.Folders.FirstOrDefault(f => f.Name == names[0]);
            foreach (var name in names.Skip(1))
                folder = folder == null ? null : folder.Folders.FirstOrDefault(f => f.Name == name);
            return folder;
        }

        /// <summary>Shows the folder (Explorer.FolderSwitch) and prints its sub folders and items.</summary>
        public MAPIFolder ShowFolder(string path)
        {
            var folder = Folder(path);
            Explorer.CurrentFolder = folder;
            _output.WriteLine("[folder switch] {0}: folders [{1}], items [{2}]", path,
                              string.Join(", ", folder.Folders.Select(f => f.Name)),
                              string.Join(", ", folder.Items.Cast<OutlookItem>().Select(i => i.Subject)));
            return folder;
        }

        /// <summary>
        /// A mail that arrives in the Inbox: sent from another Outlook, handed over as its message file and
        /// delivered unread (a received mail counts as sent, with its received time).
        /// </summary>
        public MailItem ReceiveMail(string subject, string from, string body)
        {
            var sender = new Application();
            var sent = (MailItem)sender.CreateItem(OlItemType.olMailItem);
            sent.Subject = subject;
            sent.SenderName = from;
            sent.To = "me";
            sent.Body = body;
            sent.Send();
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".msg");
            sent.SaveAs(file, OlSaveAsType.olMSG);

            var mail = (MailItem)Application.Session.OpenSharedItem(file);
            File.Delete(file);
            mail.UnRead = true;
            return (MailItem)mail.Move(Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox));
        }

        /// <summary>Drags the mail from the folder shown into the target folder (Items.ItemAdd there).</summary>
        public MailItem DropMail(MailItem mail, string targetPath)
        {
            Explorer.CurrentFolder = (MAPIFolder)mail.Parent;
            var moved = (MailItem)mail.Move(Folder(targetPath));
            _output.WriteLine("[item add] {0} dropped into {1}; its properties: {2}", moved.Subject, targetPath, Properties(moved));
            return moved;
        }

        /// <summary>A new contact saved in the folder (Items.ItemAdd there).</summary>
        public ContactItem AddContact(string folderPath, string fullName, string email, string company)
        {
            var contact = (ContactItem)Folder(folderPath).Items.Add(OlItemType.olContactItem);
            contact.FullName = fullName;
            contact.Email1Address = email;
            contact.CompanyName = company;
            contact.Save();
            _output.WriteLine("[item add] contact {0} in {1}; its properties: {2}", fullName, folderPath, Properties(contact));
            return contact;
        }

        /// <summary>Changes and saves the contact (Items.ItemChange).</summary>
        public void ChangeContact(ContactItem contact, string jobTitle)
        {
            contact.JobTitle = jobTitle;
            contact.Save();
            _output.WriteLine("[item change] contact {0} is now {1}; its properties: {2}", contact.FullName, jobTitle, Properties(contact));
        }

        /// <summary>Selects the mail in its folder (Explorer.SelectionChange) and gives what the folder then holds under that subject.</summary>
        public MailItem SelectMail(MailItem mail)
        {
            var folder = (MAPIFolder)mail.Parent;
            Explorer.CurrentFolder = folder;
            Explorer.AddToSelection(mail);
            var shown = folder.Items.OfType<MailItem>().FirstOrDefault(m => m.Subject == mail.Subject) ?? mail;
            _output.WriteLine("[selection] {0} in {1}: body \"{2}\"", shown.Subject, folder.FolderPath, (shown.Body ?? string.Empty).Trim());
            return shown;
        }

        /// <summary>Forwards the mail (its user properties come along, as in Outlook) and sends it (Application.ItemSend).</summary>
        public MailItem Forward(MailItem mail, string to)
        {
            var forward = mail.Forward();
            forward.To = to;
            _output.WriteLine("[send] {0} to {1}; its properties before: {2}", forward.Subject, to, Properties(forward));
            forward.Send();
            _output.WriteLine("[send] {0} is in {1}; its properties after: {2}", forward.Subject, ((MAPIFolder)forward.Parent).FolderPath, Properties(forward));
            return forward;
        }

        public static string Properties(OutlookItem item)
        {
            return "{" + string.Join("; ", item.UserProperties.Select(p => p.Name + "=" + p.Value)) + "}";
        }
    }
}
