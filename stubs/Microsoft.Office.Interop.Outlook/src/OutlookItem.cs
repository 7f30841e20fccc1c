// Stand-in for what Outlook's items (MailItem, ContactItem, AppointmentItem of
// Microsoft.Office.Interop.Outlook; Outlook is not rebuilt) have in common, with their UserProperties
// and Recipients. An item lives in one folder once saved; Save of a stored item raises the folder's
// ItemChange, Move raises ItemRemove in the old folder and ItemAdd in the new one. Deleting an item
// moves it to the Deleted Items of its store, or removes it where there is none (or it is there).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public abstract class OutlookItem
    {
        private readonly NameSpace _session;
        private MAPIFolder _folder;

        internal OutlookItem(NameSpace session, MAPIFolder folder)
        {
            _session = session;
            _folder = folder;
            EntryID = string.Empty;
            CreationTime = DateTime.Now;
            UserProperties = new UserProperties();
        }

        public NameSpace Session
        {
            get { return _session; }
        }

        /// <summary>Empty until the item is saved in a folder.</summary>
        public string EntryID { get; private set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public DateTime CreationTime { get; internal set; }

        public abstract string MessageClass { get; }

        public UserProperties UserProperties { get; private set; }

        /// <summary>The folder the item is in (or will be saved in); null for an item opened from a file.</summary>
        public object Parent
        {
            get { return _folder; }
        }

        internal MAPIFolder Folder
        {
            get { return _folder; }
        }

        internal bool IsStored
        {
            get { return _folder != null && _folder.Items.Contains(this); }
        }

        public void Save()
        {
            if (_folder == null)
                return;
            if (IsStored)
            {
                _folder.Items.Changed(this);
                return;
            }
            EntryID = NameSpace.NewId();
            _folder.Items.Store(this);
        }

        public void Delete()
        {
            if (!IsStored)
                throw new COMException("The item has been moved or deleted.");
            var deletedItems = _folder.Store == null ? null : _folder.Store.Root.Folders.Find(NameSpace.DefaultFolderName(OlDefaultFolders.olFolderDeletedItems));
            if (deletedItems == null || deletedItems == _folder)
            {
                _folder.Items.Remove(this);
                _folder = null;
                return;
            }
            Move(deletedItems);
        }

        /// <summary>Stores the item in the destination folder and returns it (with a new entry id, as between PST stores).</summary>
        public object Move(MAPIFolder DestFldr)
        {
            if (_folder != null)
                _folder.Items.Remove(this);
            _folder = DestFldr;
            EntryID = NameSpace.NewId();
            _folder.Items.Store(this);
            return this;
        }

        /// <summary>A saved copy in the same folder.</summary>
        public object Copy()
        {
            var copy = NewOfSameKind(_folder);
            CopyTo(copy);
            copy.Save();
            return copy;
        }

        public void Close(OlInspectorClose SaveMode)
        {
            if (SaveMode == OlInspectorClose.olSave)
                Save();
        }

        /// <summary>Shows the item in its window; the stand-in has no windows to show.</summary>
        public void Display(object Modal = null)
        {
        }

        public void SaveAs(string Path, object Type = null)
        {
            var type = Type == null ? OlSaveAsType.olMSG : (OlSaveAsType)Convert.ToInt32(Type);
            if (type == OlSaveAsType.olVCard && this is ContactItem)
                ItemFiles.WriteVCard((ContactItem)this, Path);
            else if ((type == OlSaveAsType.olMSG || type == OlSaveAsType.olMSGUnicode) && this is MailItem)
                ItemFiles.WriteMessage((MailItem)this, Path);
            else
                throw new COMException("The stand-in Outlook cannot save a " + MessageClass + " as " + type + ".");
        }

        internal abstract OutlookItem NewOfSameKind(MAPIFolder folder);

        internal virtual void CopyTo(OutlookItem copy)
        {
            copy.Subject = Subject;
            copy.Body = Body;
            copy.CreationTime = CreationTime;
            foreach (UserProperty property in UserProperties)
                copy.UserProperties.Add(property.Name, property.Type).Value = property.Value;
        }
    }

    public class UserProperties : IEnumerable<UserProperty>
    {
        private readonly List<UserProperty> _properties = new List<UserProperty>();

        public int Count
        {
            get { return _properties.Count; }
        }

        /// <summary>Adds the property, or gives the one of that name that is there.</summary>
        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null)
        {
            var property = Find(Name);
            if (property == null)
            {
                property = new UserProperty(this, Name, Type);
                _properties.Add(property);
            }
            return property;
        }

        /// <summary>The property of that name, or null.</summary>
        public UserProperty Find(string Name, object Custom = null)
        {
            return _properties.FirstOrDefault(p => p.Name.Equals(Name, StringComparison.OrdinalIgnoreCase));
        }

        internal void Remove(UserProperty property)
        {
            _properties.Remove(property);
        }

        public IEnumerator<UserProperty> GetEnumerator()
        {
            return _properties.ToList().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class UserProperty
    {
        private readonly UserProperties _owner;
        private object _value;

        internal UserProperty(UserProperties owner, string name, OlUserPropertyType type)
        {
            _owner = owner;
            Name = name;
            Type = type;
        }

        public string Name { get; private set; }

        public OlUserPropertyType Type { get; private set; }

        /// <summary>Outlook keeps a value in the property's type: dates, numbers and yes/no are converted.</summary>
        public object Value
        {
            get { return _value; }
            set
            {
                switch (Type)
                {
                    case OlUserPropertyType.olDateTime: _value = value is string ? DateTime.Parse((string)value, CultureInfo.InvariantCulture) : Convert.ToDateTime(value); break;
                    case OlUserPropertyType.olNumber:
                    case OlUserPropertyType.olCurrency:
                    case OlUserPropertyType.olPercent: _value = Convert.ToDouble(value, CultureInfo.InvariantCulture); break;
                    case OlUserPropertyType.olInteger: _value = Convert.ToInt32(value, CultureInfo.InvariantCulture); break;
                    case OlUserPropertyType.olYesNo: _value = value is string ? bool.Parse((string)value) : Convert.ToBoolean(value); break;
                    default: _value = value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture); break;
                }
            }
        }

        public void Delete()
        {
            _owner.Remove(this);
        }
    }

    public class Recipients : IEnumerable<Recipient>
    {
        private readonly List<Recipient> _recipients = new List<Recipient>();

        public int Count
        {
            get { return _recipients.Count; }
        }

        public Recipient Add(string Name)
        {
            var recipient = new Recipient(Name);
            _recipients.Add(recipient);
            return recipient;
        }

        internal void Clear()
        {
            _recipients.Clear();
        }

        public IEnumerator<Recipient> GetEnumerator()
        {
            return _recipients.ToList().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Recipient
    {
        internal Recipient(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
