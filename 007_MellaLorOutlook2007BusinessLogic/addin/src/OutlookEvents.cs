using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MellaLor.Outlook2007.BusinessLogic;
using MellaLor.Outlook2007.BusinessLogic.Enumerations;
using MellaLor.Outlook2007.BusinessLogic.Interfaces;
using MellaLor.Outlook2007.Wrappers;
using MellaLor.Utilities;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.Helpers;
using MellaLor.Utilities.ElvoLix.Notifications;
using MellaLor.Utilities.Services;
using Microsoft.Office.Interop.Outlook;

namespace MellaLor.Outlook2007
{
    /// <summary>
    /// The Outlook events the add-in answers with the Presenter's jobs:
    /// - start-up and connection changes: each product's store (online or offline name) with its
    ///   contacts folders; once connected, the product folder map and the contacts from the service;
    /// - folder switch to a product folder: the service's folders and mails (as "click to view" mails);
    /// - selecting such a mail: it is downloaded from the service in its place;
    /// - a mail added to a product folder: filed there and uploaded (moved there when it comes from
    ///   another matter); a contact added to or changed in a product's contacts folder: sent to the service;
    /// - a filed mail or a product contact deleted (moved to the store's Deleted Items): deleted on the service;
    /// - send: a mail leaves without the product's properties.
    /// The changes the add-in itself makes raise no work of their own.
    /// </summary>
    internal sealed class OutlookEvents
    {
        private readonly ThisAddIn _addIn;
        private readonly Explorer _explorer;
        private readonly object _lock = new object();
        private readonly Dictionary<string, Items> _watched = new Dictionary<string, Items>();
        private int _busy;
        private object _contactsSynced;

        public OutlookEvents(ThisAddIn addIn)
        {
            _addIn = addIn;
            _explorer = addIn.Application.ActiveExplorer();
            _explorer.FolderSwitch += OnFolderSwitch;
            _explorer.SelectionChange += OnSelectionChange;
            addIn.Application.ItemSend += OnItemSend;
            Presenter.OnConnectionChanged += OnConnectionChanged;
            Work(() => OpenProductStores(Presenter.IsConnected));
        }

        private Presenter Presenter
        {
            get { return _addIn.Presenter; }
        }

        public void Unhook()
        {
            _explorer.FolderSwitch -= OnFolderSwitch;
            _explorer.SelectionChange -= OnSelectionChange;
            _addIn.Application.ItemSend -= OnItemSend;
            Presenter.OnConnectionChanged -= OnConnectionChanged;
            lock (_lock)
            {
                _watched.Clear();
            }
        }

        private void OnConnectionChanged(ConnectionStatus connectionStatus)
        {
            Work(() =>
            {
                bool connected = connectionStatus == ConnectionStatus.Connected;
                OpenProductStores(connected);
                if (!connected)
                    return;
                Presenter.PopulateProductFolderPathMap();
                SyncContacts();
            });
        }

        /// <summary>Each product's store, named for the connection state, with its contacts folders.</summary>
        private void OpenProductStores(bool connected)
        {
            foreach (var product in Presenter.Products.Values)
            {
                var storeName = Presenter.ProductItemStoreNamePresenter.GetItemStoreNameForProductFamily(product.ProductFamily);
                var root = Presenter.Session.GetTopLevelFolder(storeName)
                           ?? Presenter.Session.GetTopLevelFolder(Presenter.AppendOffline(storeName))
                           ?? Presenter.Session.GetOrCreateTopLevelFolder(storeName, connected);
                root.Name = connected ? storeName : Presenter.AppendOffline(storeName);
                if (Presenter.ContactsInstalled(product.ProductFamily))
                {
                    Presenter.GetOrCreateContactsFolder(root.Name, true).Dispose();
                    Presenter.GetOrCreateContactsFolder(root.Name, false).Dispose();
                }
                Watch(root);
                Context.Current.Logger.InfoFormat("The store of {0} is {1}.", product.DisplayName, root.FolderPath);
            }
        }

        /// <summary>Listens to the items of the folder and its sub folders (not to those of Deleted Items).</summary>
        private void Watch(IFolder folder)
        {
            var mapiFolder = folder.MapiFolder;
            if (!_watched.ContainsKey(mapiFolder.EntryID))
            {
                var items = mapiFolder.Items;
                items.ItemAdd += item => OnItemAdd(mapiFolder, item);
                items.ItemChange += item => OnItemChange(mapiFolder, item);
                _watched.Add(mapiFolder.EntryID, items);
            }
            if (!IsDeletedItems(folder))
                folder.GetChildFolders().ForEach(Watch);
        }

        private void OnFolderSwitch()
        {
            Work(() => ShowServiceContents(OutlookFolder.Of(_explorer.CurrentFolder)));
        }

        /// <summary>The service's folders and mails in a product folder.</summary>
        private void ShowServiceContents(IFolder folder)
        {
            if (folder == null || !folder.IsTrFolder || folder.IsContacts || folder.IsCalendar || !Presenter.IsConnected)
                return;
            if (Presenter.IsMinerexSearchFolder(folder))
            {
                Context.Current.Logger.InfoFormat("{0} is the product store's search folder; nothing to show.", folder.FolderPath);
                return;
            }
            var adcPath = Presenter.GetAdcPathForOutlookPath(folder);
            if (string.IsNullOrEmpty(adcPath))
                return;

            var contents = Presenter.GetFolderData(adcPath, true, string.Empty);
            foreach (var adcFolder in contents.Folders)
            {
                using (var child = folder.GetOrCreateChildFolder(adcFolder.Name, FolderContent.Inbox, adcFolder.Type))
                {
                    if (!string.IsNullOrEmpty(adcFolder.SuppressedParent))
                        child.SuppressedParent = adcFolder.SuppressedParent;
                    Watch(child);
                }
            }

            var mails = folder.GetMailItems();
            var filed = mails.Select(m => m.GetAnyUserProperty(Presenter.PA_FILENAME)).ToList();
            mails.ForEach(m => m.Dispose());
            foreach (var email in contents.Emails.Cast<AdcFile>().Concat(contents.Files.Where(f => f.Name.EndsWith(".msg", StringComparison.OrdinalIgnoreCase))))
            {
                if (!filed.Contains(email.Name))
                    ShowServiceMail(folder, email);
                filed.Add(email.Name);
            }
        }

        private void ShowServiceMail(IFolder folder, AdcFile email)
        {
            Presenter.MetadataEmailBeingCreated = true;
            try
            {
                using (var mail = folder.CreateMailItem())
                {
                    var adcEmail = email as AdcEmail;
                    mail.Subject = adcEmail != null && !string.IsNullOrEmpty(adcEmail.Subject) ? adcEmail.Subject : Path.GetFileNameWithoutExtension(email.Name);
                    mail.Body = Presenter.GetResourceByKey("DAV.Inbox.ThisAddIn.ClickToView");
                    mail.AddCustomUserProperties(email.Name, folder.FolderPath, "True");
                    mail.AddUserProperty(email.ResourceURI ?? string.Empty, "EmailURL");
                    if (!string.IsNullOrEmpty(email.VersionHistoryUri))
                        mail.AddUserProperty(email.VersionHistoryUri, Presenter.VERSION_HISTORY_PROPNAME);
                    mail.Save();
                }
            }
            finally
            {
                Presenter.MetadataEmailBeingCreated = false;
            }
        }

        /// <summary>A "click to view" mail of the service that is selected is downloaded in its place.</summary>
        private void OnSelectionChange()
        {
            var selection = _explorer.Selection;
            var mail = selection.Count == 1 ? selection[1] as MailItem : null;
            if (mail == null)
                return;
            Work(() =>
            {
                var item = new OutlookMailItem(mail);
                using (var folder = item.Parent)
                {
                    if (folder == null || !folder.IsTrFolder || !item.IsMetadataFile() || !Presenter.IsConnected)
                        return;
                    var downloaded = Presenter.DownloadEmailFromAdc(item, folder.Is2007);
                    Context.Current.Logger.InfoFormat("Downloaded {0} into {1}.", downloaded.Subject, folder.FolderPath);
                }
            });
        }

        private void OnItemAdd(MAPIFolder mapiFolder, object item)
        {
            if (Presenter.MetadataEmailBeingCreated)
                return;
            Work(() =>
            {
                var target = OutlookFolder.Of(mapiFolder);
                var source = OutlookFolder.Of(_explorer.CurrentFolder);
                if (IsDeletedItems(target))
                    DeleteOnService(target, item);
                else if (item is MailItem)
                    FileMail(target, source, new OutlookMailItem((MailItem)item));
                else if (item is ContactItem && Presenter.ItemAllowedInFolder(ItemType.Contact, target, source) && target.IsTrFolder && target.IsContacts)
                    new OutlookContactItem((ContactItem)item).SendContactToServer(true);
            });
        }

        private void OnItemChange(MAPIFolder mapiFolder, object item)
        {
            var contact = item as ContactItem;
            if (contact == null)
                return;
            Work(() =>
            {
                var target = OutlookFolder.Of(mapiFolder);
                if (!target.IsTrFolder || !target.IsContacts || IsDeletedItems(target))
                    return;
                var wrapper = new OutlookContactItem(contact);
                wrapper.SendContactToServer(string.IsNullOrEmpty(wrapper.GetAnyUserProperty(Presenter.PA_UID)));
            });
        }

        private static bool IsDeletedItems(IFolder folder)
        {
            return folder.Name == "Deleted Items" && !folder.IsRoot && folder.Parent.IsRoot;
        }

        /// <summary>A filed mail, or a contact of the service, deleted from the product's store is deleted on the service.</summary>
        private void DeleteOnService(IFolder deletedItems, object item)
        {
            if (item is MailItem)
            {
                var mail = new OutlookMailItem((MailItem)item);
                var fileName = mail.GetAnyUserProperty(Presenter.PA_FILENAME);
                var location = mail.GetAnyUserProperty(Presenter.PA_SOURCE_LOCATION);
                if (!string.IsNullOrEmpty(fileName) && !string.IsNullOrEmpty(location))
                    Presenter.DeleteFiles(new List<FilePaths> { new FilePaths(Presenter.GetAdcPathForOutlookPath(location, fileName), null) });
            }
            else if (item is ContactItem)
            {
                var contact = new OutlookContactItem((ContactItem)item);
                if (string.IsNullOrEmpty(contact.GetAnyUserProperty(Presenter.PA_UID)))
                    return;
                var folder = contact.GetAnyUserProperty(Presenter.PA_PUBLIC) == "True" ? Presenter.SlwContactsFolderName : Presenter.SlwPrivateContactsFolderName;
                using (var root = deletedItems.Parent)
                    _addIn.ContentManagerService.DeleteContacts(new List<string> { Presenter.GetAdcPathForContactPath(Presenter.BuildPath(root) + @"\" + folder, contact.FullName) });
            }
            Context.Current.Logger.InfoFormat("A deleted item of {0} is deleted on the service.", deletedItems.FolderPath);
        }

        /// <summary>A mail dropped into a product folder is filed there and its message file uploaded, or moved from the matter it was filed in.</summary>
        private void FileMail(IFolder target, IFolder source, IMailItem mail)
        {
            bool sameForAllItems, syncWithCloud, moveCopyRequest;
            var action = Presenter.DetermineSyncOrder(target, source, false, out sameForAllItems, out syncWithCloud, out moveCopyRequest);
            if (action != ProcessAction.Continue || !syncWithCloud || !Presenter.ItemAllowedInFolder(ItemType.Mail, target, source))
            {
                Context.Current.Logger.InfoFormat("{0} in {1} is not uploaded ({2}).", mail.Subject, target.FolderPath, action);
                return;
            }

            Presenter.SetMailItemProperty(mail, target.FolderPath, true);
            var fileName = mail.GetAnyUserProperty(Presenter.PA_FILENAME);
            var file = Path.Combine(FolderLocations.TempUploadFolder(), Guid.NewGuid().ToString("N"), fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            if (!moveCopyRequest)
                mail.ItemInOutlook.SaveAs(file, OlSaveAsType.olMSG);

            var request = new FileMoveRequest
            {
                Action = moveCopyRequest ? FileAction.Move : FileAction.Upload,
                Type = IOTypes.File,
                UploadSnapshotAction = UploadSnapshotAction.DeleteFileAfterSnapshot,
                UploadFailureDirectory = FolderLocations.FailedUploadFolder,
                Source = moveCopyRequest ? Presenter.GetAdcPathForOutlookPath(source, fileName) : file,
                Destination = Presenter.GetAdcPathForOutlookPath(target, fileName),
                CreationDate = mail.ReceivedDate,
                UnreadMsg = mail.UnRead.ToString(),
                EmailMoveSource = source == null ? null : source.FolderPath,
                EmailDestination = target.FolderPath
            };
            Presenter.SendFilesToServer(Presenter.RemoveDuplicates(new List<FileMoveRequest> { request }));
            Context.Current.Logger.InfoFormat("{0} is uploaded to {1}.", mail.Subject, request.Destination);
        }

        /// <summary>A mail filed in the product (or copied from one) is sent without the product's properties.</summary>
        private void OnItemSend(object item, ref bool cancel)
        {
            var mail = item as MailItem;
            if (mail == null)
                return;
            Work(() =>
            {
                var wrapper = new OutlookMailItem(mail);
                if (string.IsNullOrEmpty(wrapper.GetUserProperty()))
                    return;
                Presenter.SetMailItemProperty(wrapper, null, false);
                var removed = wrapper.RemoveCustomProperties();
                wrapper.Save();
                Context.Current.Logger.InfoFormat("{0} is sent without {1}.", wrapper.Subject, string.Join(", ", removed));
            });
        }

        /// <summary>The service's public and private contacts into the product's two contacts folders.</summary>
        private void SyncContacts()
        {
            var product = Presenter.Products.Values.FirstOrDefault(p => Presenter.ContactsInstalled(p.ProductFamily));
            if (product == null)
                return;
            var storeName = Presenter.ProductItemStoreNamePresenter.GetItemStoreNameForProductFamily(product.ProductFamily);
            var cache = Path.Combine(Presenter.GetUserProfileFolder(), Presenter.ContactCacheFolder);
            Directory.CreateDirectory(cache);
            DateTime synced = DateTime.MinValue;

            foreach (var kind in new[] { ContactTypes.Public, ContactTypes.Private })
            {
                DateTime timestamp;
                var cards = _addIn.ContentManagerService.GetContactsData(_contactsSynced, kind, out timestamp);
                if (timestamp > synced)
                    synced = timestamp;
                using (var folder = Presenter.GetOrCreateContactsFolder(storeName, kind == ContactTypes.Public))
                {
                    foreach (var card in cards)
                        TakeContact(folder, cache, card.Data);
                }
            }
            if (synced > DateTime.MinValue)
                _contactsSynced = synced;
        }

        /// <summary>A vCard of the service replaces the contact with the same X-TRUID (or name).</summary>
        private void TakeContact(IFolder folder, string cache, string vCard)
        {
            var file = Path.Combine(cache, Guid.NewGuid().ToString("N") + ".vcf");
            File.WriteAllText(file, vCard);
            try
            {
                var properties = Presenter.ReadAndRemoveProperties(file);
                var uid = properties.Where(p => p.StartsWith(Presenter.PA_UID + ":")).Select(p => p.Substring(Presenter.PA_UID.Length + 1)).FirstOrDefault();
                var incoming = Presenter.ItemStore.OpenSharedContactItem(file);
                foreach (var contact in folder.MapiFolder.Items.OfType<ContactItem>().Select(c => new OutlookContactItem(c)).ToList())
                {
                    var same = uid != null ? contact.GetAnyUserProperty(Presenter.PA_UID) == uid : contact.FullName == incoming.FullName;
                    if (same)
                        contact.Delete();
                }
                using (var contact = incoming.Move(folder))
                {
                    contact.ReSetCustomProperties(properties);
                    contact.FixGroupName();
                    contact.Save();
                    Context.Current.Logger.InfoFormat("The contact {0} is in {1}.", contact.FullName, folder.FolderPath);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Runs the work for one event at a time; events raised by the add-in's own changes meanwhile
        /// are not worked on. A failure is logged, never thrown back into Outlook.
        /// </summary>
        private void Work(System.Action work)
        {
            lock (_lock)
            {
                if (_busy > 0)
                    return;
                _busy++;
                try
                {
                    work();
                }
                catch (System.Exception ex)
                {
                    Context.Current.Logger.Error("The add-in could not handle an Outlook event.", ex);
                }
                finally
                {
                    _busy--;
                }
            }
        }
    }
}
