// Stand-in for Outlook's MailItem, AppointmentItem and ContactItem (Microsoft.Office.Interop.Outlook;
// Outlook is not rebuilt). Send raises Application.ItemSend and, unless a handler cancels it, marks
// the mail sent and moves it to the default store's Sent Items.
using System;
using System.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public class MailItem : OutlookItem
    {
        internal MailItem(NameSpace session, MAPIFolder folder) : base(session, folder)
        {
            Recipients = new Recipients();
            UnRead = false;
            ReceivedTime = new DateTime(4501, 1, 1);
            SentOn = new DateTime(4501, 1, 1);
        }

        public override string MessageClass
        {
            get { return "IPM.Note"; }
        }

        public Recipients Recipients { get; private set; }

        /// <summary>The display names of the recipients, "; " between them; setting it replaces them.</summary>
        public string To
        {
            get { return string.Join("; ", Recipients.Select(r => r.Name)); }
            set
            {
                Recipients.Clear();
                foreach (var name in (value ?? string.Empty).Split(';').Select(n => n.Trim()).Where(n => n.Length > 0))
                    Recipients.Add(name);
            }
        }

        public string SenderName { get; set; }

        public string SenderEmailAddress { get; set; }

        public bool UnRead { get; set; }

        public bool Sent { get; internal set; }

        /// <summary>4501-01-01 (Outlook's "none") until the mail is received or sent.</summary>
        public DateTime ReceivedTime { get; internal set; }

        public DateTime SentOn { get; internal set; }

        public string TaskSubject { get; set; }

        public void Send()
        {
            if (Sent)
                throw new System.Runtime.InteropServices.COMException("The item has been sent already.");
            if (!Session.Application.RaiseItemSend(this))
                return;
            Sent = true;
            SentOn = DateTime.Now;
            ReceivedTime = SentOn;
            Move(Session.GetDefaultFolder(OlDefaultFolders.olFolderSentMail));
        }

        /// <summary>
        /// A new unsent mail "FW: subject" with the body and, as in Outlook, the user properties of this
        /// one; Save puts it into Drafts.
        /// </summary>
        public MailItem Forward()
        {
            var forward = new MailItem(Session, Session.GetDefaultFolder(OlDefaultFolders.olFolderDrafts));
            base.CopyTo(forward);
            forward.Subject = "FW: " + Subject;
            forward.CreationTime = DateTime.Now;
            return forward;
        }

        internal override OutlookItem NewOfSameKind(MAPIFolder folder)
        {
            return new MailItem(Session, folder);
        }

        internal override void CopyTo(OutlookItem copy)
        {
            base.CopyTo(copy);
            var mail = (MailItem)copy;
            mail.To = To;
            mail.SenderName = SenderName;
            mail.SenderEmailAddress = SenderEmailAddress;
            mail.UnRead = UnRead;
            mail.Sent = Sent;
            mail.ReceivedTime = ReceivedTime;
            mail.SentOn = SentOn;
            mail.TaskSubject = TaskSubject;
        }
    }

    public class AppointmentItem : OutlookItem
    {
        internal AppointmentItem(NameSpace session, MAPIFolder folder) : base(session, folder)
        {
            Recipients = new Recipients();
            Start = DateTime.Today.AddHours(DateTime.Now.Hour + 1);
            End = Start.AddMinutes(30);
        }

        public override string MessageClass
        {
            get { return "IPM.Appointment"; }
        }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public string Location { get; set; }

        public Recipients Recipients { get; private set; }

        internal override OutlookItem NewOfSameKind(MAPIFolder folder)
        {
            return new AppointmentItem(Session, folder);
        }

        internal override void CopyTo(OutlookItem copy)
        {
            base.CopyTo(copy);
            var appointment = (AppointmentItem)copy;
            appointment.Start = Start;
            appointment.End = End;
            appointment.Location = Location;
            foreach (var recipient in Recipients)
                appointment.Recipients.Add(recipient.Name);
        }
    }

    public class ContactItem : OutlookItem
    {
        internal ContactItem(NameSpace session, MAPIFolder folder) : base(session, folder)
        {
        }

        public override string MessageClass
        {
            get { return "IPM.Contact"; }
        }

        /// <summary>Outlook shows a contact's full name as its subject.</summary>
        public string FullName
        {
            get { return Subject; }
            set { Subject = value; }
        }

        public string JobTitle { get; set; }
        public string CompanyName { get; set; }
        public string Department { get; set; }
        public string Email1Address { get; set; }
        public string BusinessAddress { get; set; }
        public string HomeAddress { get; set; }
        public string MailingAddress { get; set; }
        public string HomeTelephoneNumber { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string BusinessTelephoneNumber { get; set; }
        public string PrimaryTelephoneNumber { get; set; }
        public string BusinessFaxNumber { get; set; }
        public string NickName { get; set; }
        public string ReferredBy { get; set; }
        public string WebPage { get; set; }
        public string Profession { get; set; }

        internal override OutlookItem NewOfSameKind(MAPIFolder folder)
        {
            return new ContactItem(Session, folder);
        }

        internal override void CopyTo(OutlookItem copy)
        {
            base.CopyTo(copy);
            foreach (var property in typeof(ContactItem).GetProperties().Where(p => p.DeclaringType == typeof(ContactItem) && p.CanWrite && p.Name != "FullName"))
                property.SetValue(copy, property.GetValue(this));
        }
    }
}
