/*
 * Presenter connects the Outlook folder and item side of the add-in to a content manager service
 * that talks to the server. The constructor pulls the item store, the RDO session and the content
 * manager service from an Autofac container, then loads a fixed set of localized resource strings.
 * Later calls use those strings to name folders and recognise placeholder bodies. Outlook folder
 * paths are translated into server-side paths and back. Drag-and-drop requests are accepted,
 * skipped or cancelled by checking the folder, product and client of the source and the target.
 * Server emails are downloaded and rebuilt in Outlook folders, and custom properties are written
 * into and read back out of vCard or vCalendar text. State is shared across calls in several
 * places: the resource list, the profile recorded at the last connect, and two static fields that
 * hold the placeholder bodies and the email most recently built from a download.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using MellaLor.Outlook2007.BusinessLogic.Enumerations;
using MellaLor.Outlook2007.BusinessLogic.Interfaces;
using MellaLor.Utilities;
using MellaLor.Utilities.Extensions;
using MellaLor.Utilities.ElvoLix.Resources;
using MellaLor.Utilities.Services;
using System.Diagnostics.CodeAnalysis;
using MellaLor.Utilities.UI;
using Autofac;
using MellaLor.Utilities.ElvoLix.Notifications;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.ElvoLix.Files;
using System.IO;
using System.Text.RegularExpressions;
using System.Text;
using System.Windows.Forms;
using MellaLor.Utilities.Registry;
using Redemption;
using System.Reflection;
using MellaLor.Utilities.ComUtils;

namespace MellaLor.Outlook2007.BusinessLogic
{
	public class Presenter
	{
		/// <summary>
		/// Suffix that AppendOffline adds and RemoveOffline strips; for example "Store" becomes
		/// "Store (Offline)". IsMinerexSearchFolder and IsNonMinerexSearchFolder use it to match a
		/// store under either its online or its offline name.
		/// </summary>
		public static readonly string OfflineSuffix = " (Offline)";
		/// <summary>
		/// Compared with folder names in ItemAllowedInFolder; GetFolderName returns the same
		/// literal for FolderType.Contacts, so both places have to change together.
		/// </summary>
		public static readonly string SlwContactsFolderName = "Contacts - Public";
		/// <summary>
		/// Private counterpart of the public contacts name; ItemAllowedInFolder uses the pair of
		/// names to refuse moves from public contacts into private contacts.
		/// </summary>
		public static readonly string SlwPrivateContactsFolderName = "Contacts - Private";
		public static readonly string ContactCacheFolder = "ContactCache";

		/// <summary>
		/// ReadPropsFromVCardData applies this with RegexOptions.Multiline, so each match is one
		/// whole line holding one of these tags. Because of the leading ".*", a tag anywhere in the
		/// line counts, so "item1.X-TRUID:abc" matches as well as "X-TRUID:abc". X-TRCUSTOMFIELD
		/// may carry any number of digits, such as X-TRCUSTOMFIELD12.
		/// </summary>
		public const string ContactsCustomPropsRegex = @"^.*(X\-TRUID:|X\-TRCLIENTID:|X\-TRLEGACYCLIENTID:|X\-TRGROUPDESCRIPTION:|X\-TRISCLIENTGROUP:|X\-TRPRIMARYCONTACT:|X\-TRISPUBLIC:|AGENT:|X\-TRMATTER:|X\-TRCLIENT:|X\-TRDOBIZAS:|X\-TRPARTNER:|X\-TRCUSTOMFIELD[0-9]*:).*$";

        /// <summary>
        /// AppendPropertiesToFile writes a property with this name as "X-UID:value", and
        /// ReadPropsFromVCardData renames X-UID back to this name, so the value survives a write
        /// and read round trip.
        /// </summary>
        public const string PA_UID = "X-TRUID";
        public const string PA_PUBLIC = "X-TRISPUBLIC";
        public const string PA_CLIENTGROUP = "X-TRISCLIENTGROUP";
        public const string PA_GROUPDESCRIPTION = "X-TRGROUPDESCRIPTION";
    	/// <summary>
    	/// User property that holds an item's file name. ReCreateEmailFromFile matches existing
    	/// mail items on it, and DownloadEmailFromAdc uses it to build the download and server
    	/// paths.
    	/// </summary>
    	public const string PA_FILENAME = "X-TR-FILE-NAME";
        public const string PA_SOURCE_LOCATION = "X-TR-SOURCE-LOCATION";
        public const string PA_IGNORE_FOLDER = "X-TR-IGNORE-FOLDER";
        public const string PA_IGNORE_FILE = "X-TR-IGNORE-FILE";
        /// <summary>
        /// SetMailItemProperty removes this property together with PA_EMAIL_RECEIVED when it is
        /// asked to clear an item's values.
        /// </summary>
        public const string PA_COMBOPROPS = "X-TR-COMBO-PROPS";

        public const string PA_EMAIL_RECEIVED = "X-TRDATERECEIVED";
        /// <summary>
        /// Stored as text; DownloadEmailFromAdc treats only "True", in any letter case, as unread.
        /// </summary>
        public const string PA_EMAIL_UNREAD = "X-TRUNREAD";

        public const string PA_CONTACT_FILEHASH = "X-TRCONTACTFILEHASH";
        public const string PA_sUID = "X-UID";
        
        public const string VERSION_HISTORY_PROPNAME = "VersionHistoryUri";

        public const int EXCESSIVE_ITEM_NUM = 1000;

        /// <summary>
        /// Raised from contentManagerService_OnConnectionChanged for every status except
        /// UserLoggedOut.
        /// </summary>
        public delegate void ConnectionChangedEventHandler(ConnectionStatus connectionStatus);
        public event ConnectionChangedEventHandler OnConnectionChanged;
        
        /// <summary>
        /// Carries the content manager service's upload notification on to subscribers with the
        /// same arguments.
        /// </summary>
        public delegate void UploadStatusChangedHandler(string local_path, string web_path, ProgressInformation.ProgressType status, FileAction action_type, string email_move_source, string email_destination);
        public event UploadStatusChangedHandler OnUploadStatusChanged;

        /// <summary>
        /// Raised by MapNSEToOutlookPath with the full Outlook path of the folder it resolved.
        /// </summary>
        public delegate void CreateFolder(string folderPath);
        public event CreateFolder OnCreateFolder;
        private IItemStore itemStore;
        private IContentManagerService contentManagerService;

    	private ProductFolderPathPresenter _productFolderPathPresenter;
    	private ProductItemStoreNamePresenter _productItemStoreNamePresenter;
        /// <summary>
        /// Set to the service's user profile each time the connection reports Connected. Until that
        /// first happens it is empty, so GetUserProfileFolder returns the application data folder
        /// itself.
        /// </summary>
        private string _recentUserProfile = string.Empty;

        public List<string> DeletedFolders = new List<string>();
        public readonly List<string> EmailsToDelete = new List<string>();
        
        public static bool MetadataEmailBeingCreated { get; set; }
        /// <summary>
        /// Holds the mail item that ReCreateEmailFromFile built most recently. The previous item is
        /// disposed before it is replaced. Because the field is static, every Presenter instance
        /// shares it.
        /// </summary>
        public static IMailItem DownloadingEmail = null;

        /// <summary>
        /// Lazily built cache for IsMetadataBody. It is static, so the first instance to call
        /// IsMetadataBody fixes the texts for all instances.
        /// </summary>
        private static string[] _metadataBodies = null;       

        /// <summary>
        /// The order inside the constructor matters. The item store and RDO session are set first,
        /// and the resource list is loaded before the name presenters are created, because those
        /// presenters receive this instance. The service events are wired last, so relayed events
        /// start only once the object is fully set up.
        /// </summary>
        public Presenter(IContainer container)
        {
            itemStore = container.Resolve<IItemStore>();
            RDOSession = container.Resolve<ISession>();
            GetInboxResources();
            
            _productFolderPathPresenter = new ProductFolderPathPresenter();
            _productItemStoreNamePresenter = new ProductItemStoreNamePresenter(this);
            HasCollections = false;

            contentManagerService = container.Resolve<IContentManagerService>();
			contentManagerService.ConnectionChanged += contentManagerService_OnConnectionChanged;
			contentManagerService.UploadStatusChanged += contentManagerService_OnUploadStatusChanged;
        }

		/// <summary>
		/// Builds the list of resource keys that this class and its callers look up through
		/// GetResourceByKey and TryGetResourceByKey. A key missing from this list is simply not
		/// found by those methods, even if the resource manager knows it.
		/// </summary>
		private void GetInboxResources()
        {
            List<string> keys = new List<string>
                                                {
                                                    "DAV.Inbox.CommandBars.AddCNBContextMenuButtons.Document",
                                                    "DAV.Inbox.CommandBars.AddCNBContextMenuButtons.Pleading",
                                                    "DAV.Inbox.CommandBars.AddCNBTToolbarButtons.Document",
                                                    "DAV.Inbox.CommandBars.AddCNBTToolbarButtons.Pleading",
                                                    "DAV.Inbox.CommandBars.Error.CaseNotebookClick",
                                                    "DAV.Inbox.CommandBars.Menu.OpenItem",
                                                    "DAV.Inbox.CommandBars.Menu.Standard",
                                                    "DAV.Inbox.CommandBars.Menu.Delete",
                                                    "DAV.Inbox.CommandBars.Menu.Edit",
                                                    "DAV.Inbox.CommandBars.ProductName.Concourse",
                                                    "DAV.Inbox.CommandBars.ProductName.FirmCentral",
                                                    "DAV.Inbox.CommandBars.Menu.New",
                                                    "DAV.Inbox.CommandBars.Menu.Folder",
                                                    "DAV.Inbox.CommandBars.Menu.Rename",
                                                    "DAV.Inbox.CommandBars.Menu.MenuBar",
                                                    "DAV.Inbox.CommandBars.Menu.CopyTo",
                                                    "DAV.Inbox.CommandBars.Menu.MoveTo",
                                                    "DAV.Inbox.CommandBars.Menu.SearchForMatters",
                                                    "DAV.Inbox.CommandBars.Menu.VersionHistory",
                                                    "DAV.Inbox.CommandBars.Menu.Refresh",
                                                    "DAV.Inbox.CommandBars.Menu.Send",
                                                    "DAV.Inbox.CommandBars.Menu.Move",
                                                    "DAV.Inbox.CommandBars.Menu.Print",
                                                    "DAV.Inbox.CommandBars.Menu.Close",
                                                    "DAV.Inbox.CommandBars.Warning.NoContactSelected",
                                                    "DAV.Inbox.ContentManager.Folder.DeletedItem",
                                                    "DAV.Inbox.ContentManager.Info.UpdatingContacts",
                                                    "DAV.Inbox.ContentManager.Folder.NoRecents",
                                                    "DAV.Inbox.ContentManage.Folder.Recents",
                                                    "DAV.Inbox.FolderEventHandlers.Error.ItemMove",
                                                    "DAV.Inbox.FolderEventHandlers.Error.NotSupported",
                                                    "DAV.Inbox.FolderEventHandlers.Error.FolderCannotRemoved",
                                                    "DAV.Inbox.FolderEventHandlers.Error.CannotRenamed",
                                                    "DAV.Inbox.FolderEventHandlers.Error.ReSync",
                                                    "DAV.Inbox.FolderEventHandlers.Error.CannotAdded",
                                                    "DAV.Inbox.FolderEventHandlers.Error.ActionNotSupported",
                                                    "DAV.Inbox.FolderEventHandlers.Folder.RecoveryFolder",
                                                    "DAV.Inbox.FolderEventHandlers.Error.MovedbackToInbox",
                                                    "DAV.Inbox.FolderEventHandlers.Error.CannotAddedMoveBack",
                                                    "DAV.Inbox.ProgressForm.MessageGoesHere",
                                                    "DAV.Inbox.ProgressForm.CancelButton",
                                                   "DAV.Inbox.ProgressForm.Progress",
                                                    "DAV.Contacts.SyncOutlookContacts",
                                                    "DAV.Inbox.ThisAddIn.SearchFolders",
                                                    "DAV.Inbox.ThisAddIn.BusinessCardView",
                                                    "DAV.Inbox.ThisAddIn.People",
                                                    "DAV.Inbox.ThisAddIn.Error.CannotAccessPath",
                                                    "DAV.Inbox.ThisAddIn.Loading",
                                                    "DAV.Inbox.ThisAddIn.Downloading",
                                                    "DAV.Inbox.ThisAddIn.ClickToView",
                                                    "DAV.Inbox.ThisAddIn.Offline",
                                                    "DAV.Inbox.ThisAddIn.ErrorDownloadingFile",
                                                    "DAV.Inbox.ThisAddIn.Error.ItemCannotAdded",
                                                    "DAV.Inbox.ThisAddIn.Error.ContactCannotAdded",
                                                    "DAV.Inbox.ThisAddIn.Error.CannotMovedToPrivateContacts",
                                                    "DAV.Inbox.ThisAddIn.Error.ActionNotAllowed",
                                                    "DAV.Inbox.ThisAddIn.Error.CannotAddDocument",
                                                    "DAV.Inbox.ThisAddIn.Error.CannotAddjournal",
                                                    "DAV.Inbox.ThisAddIn.Error.CannotAddMail",
                                                    "DAV.Inbox.ThisAddIn.Error.CanNotAddMeeting",
                                                    "DAV.Inbox.ThisAddIn.Error.CanNotAddNote",
                                                    "DAV.Inbox.ThisAddIn.Error.CanNotAddReport",
                                                    "DAV.Inbox.ThisAddIn.Error.CanNotAddTask",
                                                    "DAV.Inbox.ThisAddIn.Error.CanNotAddItem",
                                                    "DAV.Inbox.ThisAddIn.Error.MailCannotAdded",
                                                    "DAV.Inbox.ThisAddIn.Error.DeleteContact",
                                                    "DAV.Inbox.ThisAddIn.Error.DeleteGroup",
                                                    "DAV.Inbox.CopyDownloadingDlg.CopyingFile",
                                                    "DAV.Inbox.CopyDownloadingDlg.ButtonCancel",
                                                    "DAV.Inbox.CopyDownloadingDlg.Search",
                                                    "DAV.Inbox.CopyDownloadingDlg.ChkboxIncludeCloseMatter",
                                                    "DAV.Inbox.CopyDownloadingDlg.CopyingFile",
                                                    "DAV.Inbox.CopyDownloadingDlg.SortBy",
                                                    "DAV.Inbox.CopyDownloadingDlg.Matters",
                                                    "DAV.Inbox.CopyDownloadingDlg.Title",
                                                    "DAV.Inbox.CopyDownloadingDlg.ddlMatters.Text",
                                                    "DAV.Inbox.CopyDownloadingDlg.txtMatter",
                                                    "DAV.Inbox.EmailView.From",
                                                    "DAV.Inbox.EmailView.To",
                                                    "DAV.Inbox.EmailView.Subject",
                                                    "DAV.Inbox.EmailView.ReceivedDate",
                                                    "DAV.Inbox.EmailView.Folder.DeletedItem",
                                                    "DAV.Inbox.EmailView.TemplateEmail",
                                                    "DAV.Inbox.EmailView.Body",
                                                    "DAV.Inbox.FolderName.Workbench",
                                                    "DAV.Inbox.FolderName.LegalSuite",
                                                    "DAV.Inbox.FolderName.Calendar",
                                                    "DAV.Inbox.FolderName.PublicContact",
                                                    "DAV.Inbox.FolderName.PrivateContact",
                                                    "DAV.Inbox.FolderName.Notes",
                                                    "DAV.Inbox.FolderName.Tasks",
                                                    "DAV.Inbox.Presenter.UnsupportedEnumeration",
                                                    "DAV.Inbox.Presenter.UrlMissing",
                                                    "DAV.Inbox.Preesenter.ToeknMissing",
                                                    "DAV.Inbox.ThisAddIn.Error.PublicContactCannotMovedToPrivateContacts",
                                                    "DAV.Inbox.SearchDialog.NoResultFoundFor",
                                                    "DAV.Inbox.SearchDialog.NoResultFound",
                                                    "DAV.Inbox.SearchDialog.TxtMatter.Title",                                                    
                                                    "DAV.Utilities.UserMessages.ActionNotSupportedError",
                                                    "DAV.Calendar.Error.InvalidCategory",
                                                    "DAV.Calendar.Error.TRCategoryChanging",
                                                    "DAV.Calendar.Error.NonTRCategoryUsing",
                                                    "DAV.Calendar.Store.RefreshConfirmation",
                                                    "DAV.Calendar.Store.RefreshDataLoss",
													"DAV.Calendar.Store.CalendarName2007",
													"DAV.Calendar.Store.CalendarName20102013" 


                                                };
			// The result is kept as one sequence. Each lookup scans it with FirstOrDefault and
			// compares keys case-insensitively.
			_resources = ResourceMessagesManager.Instance().GetResources(keys, true);
		}

		private IEnumerable<ResourceMessageItem> _resources;
		public IItemStore ItemStore
        {
            get
            {
                return this.itemStore;
            }
        }

        /// <summary>
        /// Entry ID of an email imported earlier. DownloadEmailFromAdc compares it with the item's
        /// EntryID to pick the in-place RDO re-import path.
        /// </summary>
        public string IDOfImportedEmail { get; set; }
		
		public INamespace Session
        {
            get
            {
                return this.itemStore.Session;
            }
        }

        /// <summary>
        /// Assigned once, in the constructor, from the container; DownloadEmailFromAdc and
        /// TryGetSearchFolderEntryId get their existing RDO session from it.
        /// </summary>
        public ISession RDOSession { get; private set; }

        /// <summary>
        /// Looks for the root folder under its online name first and then under its offline name,
        /// and creates it under the online name only if neither exists. It then renames the folder
        /// to SLWRootFolderName. A folder found under the offline name while connected is therefore
        /// renamed to the online name, and the reverse happens while offline.
        /// </summary>
        public IFolder SLWRootFolder
        {
            get
            {
                IFolder f = Session.GetTopLevelFolder("Firm Central", false);
                if(f == null)
                {
                    f = Session.GetTopLevelFolder("Firm Central (Offline)", false);
                }
                if(f == null)
                {
                    f = Session.GetOrCreateTopLevelFolder("Firm Central", true);
                }
                f.Name = SLWRootFolderName;
                return f;
            }
        }

        /// <summary>
        /// Checks the same two names as SLWRootFolder without creating or renaming anything.
        /// </summary>
        public bool SLWRootFolderExists
        {
            get
            {
                return (itemStore.Session.GetTopLevelFolder("Firm Central", false) != null ||
                    itemStore.Session.GetTopLevelFolder("Firm Central (Offline)", false) != null);
            }
        }

        /// <summary>
        /// Chooses the online or offline root name from the service's connection state; when there
        /// is no service the offline name is used.
        /// </summary>
        public string SLWRootFolderName
        {
            get
            {
                if (contentManagerService == null)
                {
                    return "Firm Central (Offline)";
                }
                return contentManagerService.IsConnected ? "Firm Central" : "Firm Central (Offline)";
            }
        }

        public bool IsConnected
        {
            get
            {
                return contentManagerService != null && contentManagerService.IsConnected;
            }
        }

        public ProductFolderPathPresenter ProductFolderPathPresenter
        {
            get
            {
                return _productFolderPathPresenter;
            }
        }

        public ProductItemStoreNamePresenter ProductItemStoreNamePresenter
        {
            get
            {
                return _productItemStoreNamePresenter;
            }
        }

        public bool HasCollections { get; set; }

        /// <summary>
        /// Case-insensitive lookup in the loaded resources. A missing key and a resource with a
        /// null or empty Title both return false, and value is left as the empty string in either
        /// case.
        /// </summary>
        public bool TryGetResourceByKey(string key, out string value)
        {
            value = string.Empty;
            ResourceMessageItem resource = _resources.FirstOrDefault(r => r.Key.Equals(key, StringComparison.InvariantCultureIgnoreCase));
            if (resource == null || string.IsNullOrEmpty(resource.Title))
            {
                return false;
            }
            value = resource.Title;
            return true;
        }
        
        /// <summary>
        /// Returns the empty string when the resources are not loaded, the key is unknown, or the
        /// Title is null; an empty Title comes back as empty too.
        /// </summary>
        public string GetResourceByKey(string key)
		{
			if(_resources == null){ return string.Empty; }
			ResourceMessageItem resource = _resources.FirstOrDefault(r => r.Key.Equals(key, StringComparison.InvariantCultureIgnoreCase));
			return resource == null || resource.Title == null ? string.Empty : resource.Title;
        }

    	/// <summary>
    	/// With loading true the result is the loading text inside angle brackets, otherwise the
    	/// recents text inside square brackets. GetAdcPathForOutlookPath relies on this pairing to
    	/// turn the loading placeholder back into the recents name.
    	/// </summary>
    	public string GetRecentsFolderName(bool loading = false)
    	{
    		return loading ? string.Format("<{0}>", GetResourceByKey("DAV.Inbox.ThisAddIn.Loading")) : string.Format("[{0}]", GetResourceByKey("DAV.Inbox.ContentManage.Folder.Recents"));
    	}

        /// <summary>
        /// Resolves a backslash-separated Outlook path one level at a time. Leading and trailing
        /// backslashes are trimmed, the first segment names a top-level folder, and each later
        /// segment is URI-unescaped before the child lookup. For example "\Root\A%20B\C\" opens
        /// Root, then "A B", then C. The result is null as soon as any level is missing. The caller
        /// owns the returned folder.
        /// </summary>
        public IFolder GetFolder(string path)
        {
            var chars = new[] { '\\' };
            path = path.Trim(chars);
            string[] pathArry = path.Split(chars);
            string root = pathArry[0];
            var folder = itemStore.Session.GetTopLevelFolder(root);
            bool found = true;
            int i = 1;
            while (found)
            {
                // The loop ends when a lookup returned null or when every segment has been used; a
                // path with a single segment returns the top-level folder.
                if ( null == folder || i == pathArry.Length)
                {
                    found = false;
                }
                else
                {
                    var subfolder = System.Uri.UnescapeDataString(pathArry[i]);
                    i++;
                    var childFolder = folder.GetChildFolder(subfolder);
                    // Each parent is disposed once its child has been fetched, so only the deepest
                    // folder is left open.
                    folder.Dispose();
                    folder = childFolder;
                }
            }
            return folder;
        }

        /// <summary>
        /// Returns null when the product family is not in Products. For Root and Inbox it returns
        /// the family's top-level folder, which may be null. Any other type gets the child folder
        /// named by GetFolderName, which is created with the requested content type if it does not
        /// exist yet.
        /// </summary>
        public IFolder GetFolder(FolderType folderType, FolderContent content, PaProductFamily productFamily)
        {
            Product product;

            if (!Products.TryGetValue(productFamily, out product))
            {
                return null;
            }

        	string path = product.DisplayName;
        	path = ProductItemStoreNamePresenter.GetItemStoreNameForProductName(path);
			var family = Session.GetTopLevelFolder(path);

            if (folderType == FolderType.Root || folderType == FolderType.Inbox)
            {
                return family;
            }
			if (family == null)
			{
				return null;
			}
				// GetFolderName throws NotSupportedException for folder types it does not map;
				// this runs only after the Root and Inbox early return.
				string folderName = GetFolderName(folderType, productFamily);
            if (family.ChildFolderExists(folderName))
            {
                return family.GetChildFolder(folderName);
            }
            IFolder retVal = family.CreateChildFolder(folderName, content);
            // The new folder's Name is set explicitly right after CreateChildFolder.
            retVal.Name = folderName;
            return retVal;
        }

        /// <summary>
        /// The calendar folder is looked up as a top-level folder, not as a child of the product
        /// root; its name is the product root name followed by " Calendar".
        /// </summary>
        public IFolder GetCalendarRootFolder(PaProductFamily productFamily)
        {
            return Session.GetTopLevelFolder(GetFolderName(MellaLor.Outlook2007.BusinessLogic.Enumerations.FolderType.Calendar, productFamily));
        }

        public BrowseDialog LaunchBrowseDialog(string rootName, PaProductFamily family)
        {
            return new BrowseDialog(rootName, family, contentManagerService, true);
        }

        /// <summary>
        /// Maps a folder type to its Outlook name. Only Root, Inbox and Calendar depend on the
        /// product family: Concourse gets its own root name, and every other family shares the
        /// second one. The contacts, notes and tasks names are the same for all families. Any other
        /// type throws NotSupportedException, and the message carries the translated text and the
        /// enum name.
        /// </summary>
        private string GetFolderName(FolderType folderType, PaProductFamily productFamily)
        {
            string folderName = string.Empty;
            switch (folderType)
            {
                case FolderType.Root:
                case FolderType.Inbox:
                    folderName = productFamily == PaProductFamily.Concourse ? "Concourse" : "Firm Central";
                    break;
                case FolderType.Calendar:
                    folderName = string.Format("{0} {1}", productFamily == PaProductFamily.Concourse ? "Concourse" : "Firm Central", "Calendar");
                    break;
                case FolderType.Contacts:
                    folderName = "Contacts - Public";
                    break;
                case FolderType.ContactsPrivate:
                    folderName = "Contacts - Private";
                    break;
                case FolderType.Notes:
                    folderName = "Notes";
                    break;
                case FolderType.Tasks:
                    folderName = "Tasks";
                    break;
                default:
                    var message = new StringBuilder();
                    message.AppendFormat("Presenter.GetFolderName() {0} {1}", ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Inbox.Presenter.UnsupportedEnumeration"), folderType.ToString());
                    throw new NotSupportedException(message.ToString());
            }
            return folderName;
        }

		/// <summary>
		/// Returns true only when the folder is the search root of a store whose name matches no
		/// product's item store, online or offline. The search root of a product store returns
		/// false, any other folder returns false, and so does a folder whose IDs cannot be read.
		/// </summary>
		public bool IsNonMinerexSearchFolder( IFolder folder )
		{
			string folderEntryId, storeName, searchFolderEntryId;
			if ( TryGetSearchFolderEntryId( folder, out folderEntryId, out storeName, out searchFolderEntryId ) )
			{
				//Assume that any folder not in our Minerex StoreId is a non-Minerex search folder.
				foreach ( var product in Products )
				{
					var itemStoreName = ProductItemStoreNamePresenter.GetItemStoreNameForProductFamily(
						product.Value.ProductFamily );
					if ( itemStoreName.Equals( storeName, StringComparison.InvariantCultureIgnoreCase ) ||
						 AppendOffline( itemStoreName ).Equals( storeName, StringComparison.InvariantCultureIgnoreCase ) )
					{
						// Once the store belongs to a product, being its search root settles the
						// answer as false.
						if ( folderEntryId.Equals( searchFolderEntryId, StringComparison.OrdinalIgnoreCase ) )
							return false;
					}
				}
				// No product store matched, so the result depends only on whether the folder is
				// this store's search root.
				return folderEntryId.Equals( searchFolderEntryId, StringComparison.OrdinalIgnoreCase );
			}
			return false;
		}

		/// <summary>
		/// Fills in the folder's RDO entry ID, its store name and the entry ID of that store's
		/// search root. It returns false for a null folder, for a folder without a MapiFolder, and
		/// when reading the search root throws a COMException. On that last path folderEntryId and
		/// storeName are already set. The COM objects obtained are passed through the ComScope for
		/// the length of the using block.
		/// </summary>
		private bool TryGetSearchFolderEntryId( IFolder folder, out string folderEntryId, out string storeName,
													out string searchFolderEntryId )
		{
			folderEntryId = null;
			storeName = null;
			searchFolderEntryId = null;

			//If the folder's MAPIFolder is null it probably MB. For example Sent Items or Calendar.
			if ( folder == null || folder.MapiFolder == null )
				return false;

			using ( var scope = new ComScope() )
			{
				RDOSession rdoSession = null;
				RDOFolder2 rdoFolder = null;
				try
				{
					// Tries the existing RDO session first. Any exception here or in
					// GetFolderFromID leads to a new session bound to Outlook's MAPI object.
					rdoSession = RDOSession.GetExistingRDOSession();
					//Get a copy of the Outlook folder as an RDOFolder2 so we have access to all the new properties.
					rdoFolder = (RDOFolder2)scope.AddNGo( rdoSession.GetFolderFromID( folder.EntryID, folder.StoreID ) );
				}
				catch
				{
					// If we don't have one try to create it...
					rdoSession = scope.AddNGo( RDOSession.GetNewRDOSession() );
					// The new RDO session shares Outlook's MAPI session through its MAPIOBJECT, so
					// the folder and store IDs read from Outlook resolve in it.
					rdoSession.MAPIOBJECT = scope.AddNGo( Session.MAPIObject );
					//Get a copy of the Outlook folder as an RDOFolder2 so we have access to all the new properties.
					rdoFolder = (RDOFolder2)scope.AddNGo( rdoSession.GetFolderFromID( folder.EntryID, folder.StoreID ) );
				}

				folderEntryId = rdoFolder.EntryID;
				var rdoStore = scope.AddNGo( rdoFolder.Store );

				storeName = rdoStore.Name;
				try
				{
					// Some stores have no search root folder; that COMException is turned into a
					// false result.
					var rdoSearchFolder = scope.AddNGo( rdoStore.SearchRootFolder );
					searchFolderEntryId = rdoSearchFolder.EntryID;
				}
				catch ( COMException )
				{
					return false;
				}
			}
			return true;
		}

    	/// <summary>
    	/// Tells whether a body is exactly one of the placeholder texts: click to view, loading, or
    	/// download error. Each is accepted alone, followed by "\r\n", or followed by " \r\n",
    	/// which makes nine variants. For example the loading text plus "\r\n" matches, while the
    	/// loading text plus a single space does not. The comparison is exact and case-sensitive.
    	/// </summary>
    	public bool IsMetadataBody(string body)
    	{
			if (_metadataBodies == null)
			{
				// ReSharper disable ConvertToConstant.Local
				var loading = GetResourceByKey("DAV.Inbox.ThisAddIn.Loading");
				var error = GetResourceByKey("DAV.Inbox.ThisAddIn.ErrorDownloadingFile");
				var clickToView = GetResourceByKey("DAV.Inbox.ThisAddIn.ClickToView");
				// ReSharper restore ConvertToConstant.Local
					
				_metadataBodies = new[]
				                  	{
				                  		clickToView + " \r\n", clickToView + "\r\n", clickToView, loading + " \r\n", loading + "\r\n",
				                  		loading, error + " \r\n", error + "\r\n", error
				                  	};
			}

			return _metadataBodies.Contains(body);
    	}

		/// <summary>
		/// Returns true only when the folder is the search root of a store whose name equals some
		/// product's item store name, either as is or with the offline suffix. It returns false in
		/// every other case, including when the IDs cannot be read.
		/// </summary>
		public bool IsMinerexSearchFolder( IFolder folder )
		{
			string folderEntryId, storeName, searchFolderEntryId;
			if ( TryGetSearchFolderEntryId( folder, out folderEntryId, out storeName, out searchFolderEntryId ) )
			{
				foreach ( var product in Products )
				{
					var itemStoreName = ProductItemStoreNamePresenter.GetItemStoreNameForProductFamily(
						product.Value.ProductFamily );
					if ( itemStoreName.Equals( storeName, StringComparison.InvariantCultureIgnoreCase ) ||
						 AppendOffline( itemStoreName ).Equals( storeName, StringComparison.InvariantCultureIgnoreCase ) )
					{
						if ( folderEntryId.Equals( searchFolderEntryId, StringComparison.OrdinalIgnoreCase ) )
							return true;
					}
				}
			}
			return false;
		}

    	public FolderContentMetaData GetRootFolderData()
        {
			// The empty path stands for the root listing and is always fetched fresh rather than
			// taken from the cache.
			return contentManagerService.GetFolderContentMetaData(string.Empty, FolderMetaDataRequest.CacheUsageOptions.GetFreshItem, false, "", false);
        }

		public MellaLor.Utilities.ElvoLix.FeaturesArea.Features GetFeatureInfo(PaProductFamily productFamily)
		{
			return contentManagerService.GetFeatureInfo(productFamily, 10);
		}

        public FolderContentMetaData GetFolderData(string fullHttpPath, bool forceRefresh, string matterUrl)
        {
            // forceRefresh chooses between a fresh fetch and preferring the cache. The matter flag
            // is true whenever matterUrl differs from string.Empty, which includes a null
            // matterUrl.
            return contentManagerService.GetFolderContentMetaData(fullHttpPath, forceRefresh ? FolderMetaDataRequest.CacheUsageOptions.GetFreshItem : FolderMetaDataRequest.CacheUsageOptions.PreferCacheOrWaitForOnlineIfNoCache, matterUrl != string.Empty, matterUrl, false);
        }

        public void AnnounceDisconnectedState()
        {
            contentManagerService.AnnounceDisconnectedState();
        }

		public void DeleteFiles(List<FilePaths> deleteRequests)
		{
			contentManagerService.DeleteFiles(deleteRequests);
		}

        public void SendFilesToServer(List<FileMoveRequest> moveRequests)
		{
			contentManagerService.SendFiles(moveRequests, true);
        }

        /// <summary>
        /// Inserts the properties before the end of the vCard or vCalendar in the file
        /// </summary>
        public void AppendPropertiesToFile(string sFilepath, string[] properties)
        {
            // An empty array returns before the file is read. The properties go in before the
            // first "END:VCARD", or else before the first "END:VCALENDAR"; if neither is found the
            // Insert calls throw. Every line is inserted at the same index, so the lines end up in
            // reverse order, with the marker line first. For example
            // ["X-TRUID:1","X-TRISPUBLIC:True"] produces the marker, then X-TRISPUBLIC:True, then
            // X-UID:1, then END:VCARD.
            if (properties.Length == 0)
                return;

            string fileContentNoProps;
            using (var reader = new StreamReader(sFilepath))
            {
                fileContentNoProps = reader.ReadToEnd();
            }

            var indexBeforeAddProps = fileContentNoProps.IndexOf("END:VCARD", StringComparison.Ordinal);
            if(indexBeforeAddProps == -1)
                indexBeforeAddProps = fileContentNoProps.IndexOf("END:VCALENDAR", StringComparison.Ordinal);

            foreach (var prop in properties)
            {
                var propArray = prop.Split(new[] { ':' });
                // An X-TRUID property is written as X-UID carrying the text between the first and
                // second colon; every other property is written unchanged.
                var propToWrite = propArray[0] == PA_UID ? "X-UID:" + propArray[1] : prop;
                fileContentNoProps = fileContentNoProps.Insert(indexBeforeAddProps, propToWrite + "\r\n");
            }
            fileContentNoProps = fileContentNoProps.Insert(indexBeforeAddProps, "X-TRAAA:CUSTOMPROPS\r\n");

            // The new StreamWriter replaces the file's whole contents with the edited text.
            using (var writer = new StreamWriter(sFilepath))
            {
                writer.Write(fileContentNoProps);
            }
        }
        
		/// <summary>
		/// Returns FolderPath cut just after its last backslash, which is the parent's path with a
		/// trailing backslash. For example "\\Root\A\B" gives "\\Root\A\". A path with no backslash
		/// is returned whole.
		/// </summary>
		public string GetPathFromRootToFolder(IFolder targetFolder)
		{
            string path = targetFolder.FolderPath;
            int farthestSlashIndex = path.LastIndexOf("\\", StringComparison.Ordinal);
            
            if (farthestSlashIndex == -1)
            {
                return path;
            }

            string newPath = path.Substring(0, farthestSlashIndex + 1);
            return newPath;
		}

        /// <summary>
        /// Rebuilds a folder's path by recursing up to the top-level folder, which supplies its own
        /// FolderPath. Each parent is disposed once its path is known. When a folder reports
        /// SuppressedParent, that name is inserted between the parent path and the folder name. For
        /// example parent "\\Root", suppressed "X" and folder "B" give "\\Root\X\B".
        /// </summary>
        public string BuildPath(IFolder folder)
        {
            IFolder parent = folder.Parent;
            if (parent != null)
            {
                string parentPath = BuildPath(parent);
                parent.Dispose();
                string suppress = folder.SuppressedParent;

                if (suppress != null)
                {
                    return parentPath.EnsureEndsWith("\\") + suppress.EnsureEndsWith("\\") + folder.Name;
                }
                
                return parentPath.EnsureEndsWith("\\") + folder.Name;
            }
            return folder.FolderPath;
        }

		[ExcludeFromCodeCoverage]
		public string GetAdcPathForOutlookPath(IFolder folder, string fileName = "")
		{
			string path = BuildPath(folder);
			return GetAdcPathForOutlookPath(path, fileName);
		}

		/// <summary>
		/// Converts an Outlook path into a server path. Leading backslashes are trimmed, the path
		/// is split into segments and the file name is appended if it is not blank. The first
		/// segment is mapped from item store name to product name, and a second segment equal to
		/// the loading placeholder becomes the recents name. For example
		/// "\\Store\&lt;Loading&gt;\M" with "a.msg" gives "Product\[Recents]\M\a.msg", with the
		/// resource texts in the brackets.
		/// </summary>
		public string GetAdcPathForOutlookPath(string path, string filename)
		{
			string adcPath;
			string pathWithoutBackSlash = path.TrimStart(new[] {'\\'});
			var result = new List<string>(pathWithoutBackSlash.Split(new[] {'\\'}));

			if (!string.IsNullOrWhiteSpace(filename))
			{
				result.Add(filename);
			}

			try
			{
				result[0] = ProductItemStoreNamePresenter.GetProductNameForItemStoreName(result[0]);
				if (result.Count > 1 && result[1].Equals(GetRecentsFolderName(true)))
				{
					result[1] = GetRecentsFolderName(false);
				}
			}
			catch (IndexOutOfRangeException)
			{
				// Only an IndexOutOfRangeException raised during the mapping is turned into an
				// empty result; other exceptions propagate to the caller.
				return string.Empty;
			}
			
			adcPath = string.Join("\\", result);
			return adcPath;
		}

        /// <summary>
        /// Rebuilds a downloaded .msg file as a mail item in parentFolder and returns it. Outside
        /// 2007 folders, or when bUseRDO is false, the file is opened and moved into the folder,
        /// and properties are added. Otherwise the existing item whose file name matches is
        /// re-imported through RDO. The result is null when the file cannot be opened or, on the
        /// RDO path, when no item matches.
        /// </summary>
        private IMailItem ReCreateEmailFromFile(IFolder parentFolder, string title, string mailItemPath, string messagePath, bool bUseRDO, string emailUrl, bool bUnread, string versionHistoryUri = "")
        {
            IMailItem newMailItem = null;
            try
            {
                if (!parentFolder.Is2007 || !bUseRDO)
                {
                    var importedMailItem = this.ItemStore.OpenSharedMailItem(messagePath);
                    
                    if (importedMailItem != null)
                    {
                        string destinationPath = parentFolder.FolderPath + "\\" + title;
                        DateTime lastModified = System.IO.File.GetCreationTime(messagePath);

                        // Before the new copy is moved in, the first existing item whose stored
                        // file-name path equals the destination is removed, so the folder does not
                        // end up with two copies.
                        List<IMailItem> mailItems = parentFolder.GetMailItems();
                        foreach (IMailItem mailItem in mailItems)
                        {
                            string existingItemPath = mailItem.ParentFolderPath + "\\" + mailItem.GetAnyUserProperty(PA_FILENAME);
                            if (existingItemPath == destinationPath)
                            {
                                mailItem.SortAndDelete();
                                break;
                            }
                        }
                        // Every listed item is disposed, including the one that was just deleted.
                        mailItems.ForEach(mailItem => mailItem.Dispose());

                        newMailItem = importedMailItem.Move(parentFolder);
                        newMailItem.UnRead = bUnread;

                        newMailItem.AddUserProperty(destinationPath, null);

                        // The file's creation time replaces the item's received date when their
                        // hours differ. For example, created at 14:05 and received at 13:59 gives
                        // hours 14 and 13, so the creation time is stored.
                        newMailItem.AddUserProperty(lastModified.Hour != importedMailItem.ReceivedDate.Hour ? lastModified : importedMailItem.ReceivedDate, PA_EMAIL_RECEIVED );
                        newMailItem.AddCustomUserProperties(title, parentFolder.FolderPath, "True" );
                        newMailItem.AddUserProperty( emailUrl, "EmailURL" );
                        if (!String.IsNullOrEmpty(versionHistoryUri))
                        {
                            newMailItem.AddUserProperty(versionHistoryUri, VERSION_HISTORY_PROPNAME);
                        }

                        // Only one downloaded item is kept in the static field, so the previous
                        // one is released before the new one is stored.
                        if (DownloadingEmail != null)
                        {
                            DownloadingEmail.Dispose();
                        }

                        DownloadingEmail = newMailItem;

                        importedMailItem.Dispose();
                    }
                }
                else
                {
                    string parentFolderPath = parentFolder.FolderPath;
                    string destinationPath = parentFolderPath + "\\" + title;

                    List<IMailItem> mailItems = parentFolder.GetMailItems();
                    foreach (IMailItem mailItem in mailItems)
                    {
                        // This path builds the comparison path from parentFolderPath rather than
                        // from each item's ParentFolderPath.
                        string existingItemPath = parentFolderPath + "\\" + mailItem.GetAnyUserProperty(PA_FILENAME);
                        if (existingItemPath == destinationPath)
                        {
                            // The matching item is not disposed because the re-imported result is
                            // returned; every non-matching item is disposed.
                            newMailItem = mailItem.RDOImport(messagePath, destinationPath, emailUrl, bUnread, versionHistoryUri);
                        }
                        else
                        {
                            mailItem.Dispose();
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return newMailItem;
        }

        /// <summary>
        /// Makes a server-backed email complete in Outlook. When the item is the recorded imported
        /// email in a 2007 folder and is not a metadata placeholder, it is re-imported through RDO
        /// in place. Otherwise, if it has a stored file name, the .msg file is downloaded and the
        /// item is rebuilt from it. An item without a file name is returned unchanged. Errors are
        /// logged and rethrown.
        /// </summary>
        public IMailItem DownloadEmailFromAdc(IMailItem mailItem, bool bUseRDO, string sourceLocation = null)
        {
            try
            {
                string unreadString = mailItem.GetAnyUserProperty(PA_EMAIL_UNREAD);
                // The unread state is read before any re-import, so it can be restored if the
                // rebuilt item loses it.
                bool bUnread = !string.IsNullOrEmpty(unreadString) && unreadString.Equals("True", StringComparison.InvariantCultureIgnoreCase);
                
                if (IDOfImportedEmail != null && mailItem.Parent.Is2007 && IDOfImportedEmail == mailItem.EntryID)
                {
                    if (mailItem.RDOItemInOutlook == null)
                    {
                        // The RDO message is fetched only when the item does not already carry
                        // one.
                        mailItem.RDOItemInOutlook = this.RDOSession.GetExistingRDOSession().GetMessageFromID(IDOfImportedEmail);
                    }

                    //if item is not a metadata file leave as is
                    if (!mailItem.IsMetadataFile())
                    {
                        mailItem = mailItem.RDOImport(null, null, null, bUnread, "");
                        string unread = mailItem.GetAnyUserProperty(PA_EMAIL_UNREAD);
                        // The stored unread marker is added back only when the re-imported item
                        // has none and the original had one.
                        if (string.IsNullOrEmpty(unread) && !string.IsNullOrEmpty(unreadString))
                        {
                            mailItem.AddUserProperty( unreadString, PA_EMAIL_UNREAD);
                        }
                        return mailItem;
                    }
                }
                string filename = mailItem.GetAnyUserProperty( PA_FILENAME );

                if (!(String.IsNullOrEmpty( filename )))
                {
                    IFolder folder = mailItem.Parent;
                    // An explicit sourceLocation takes priority over the item's own folder when
                    // the server path is built.
                    var adcPath = String.IsNullOrEmpty(sourceLocation) ? GetAdcPathForOutlookPath(folder, filename) : GetAdcPathForOutlookPath(sourceLocation, filename);

					string emailUrl = mailItem.GetAnyUserProperty( "EmailURL" );
					string versionHistoryUri = mailItem.GetAnyUserProperty(VERSION_HISTORY_PROPNAME);

                    var fileRequest = new FileDownloadRequest { URL = emailUrl, Source = adcPath, Destination = FolderLocations.OutlookDownloadFolder() + @"\" + filename };
                    // ReCreateEmailFromFile opens fileRequest.Destination right after this call,
                    // so the file must already be at that path by then.
                    contentManagerService.GetFileFromServer(fileRequest);

                    mailItem = ReCreateEmailFromFile( folder, filename, fileRequest.Source, fileRequest.Destination, bUseRDO, emailUrl, bUnread, versionHistoryUri);
                    // The folder is disposed only after ReCreateEmailFromFile has finished using
                    // it.
                    folder.Dispose();

                    string unread = mailItem.GetAnyUserProperty(PA_EMAIL_UNREAD);
                    if (string.IsNullOrEmpty(unread) && !string.IsNullOrEmpty(unreadString))
                    {
                        mailItem.AddUserProperty( unreadString, PA_EMAIL_UNREAD);
                    }

					mailItem.Save();

					// The downloaded .msg file in the download folder is no longer needed once the
					// item is saved, and failures to delete it are ignored.
					try
					{
						//this will remove the email from tempdata in outlook
						System.IO.File.Delete(fileRequest.Destination);
					}
					catch (Exception)
					{
					}
                }
            }
            catch (Exception e)
            {
				Context.Current.Logger.Error("Failed to download email.", e);
				throw;
            }
            return mailItem;
		}

		/// <summary>
		/// Rebuilds the product-to-folder map from the server's root listing. When there is no root
		/// data the method returns before clearing, so the old map is kept. Otherwise the map is
		/// cleared, and each server root folder name is paired with the same item store root path.
		/// </summary>
		public void PopulateProductFolderPathMap()
        {
            var rootFolderData = GetRootFolderData();
            if(rootFolderData == null)
            {
                return;
            }
            var rootFolder = this.itemStore.RootFolder;
          
            _productFolderPathPresenter.ClearCollection();
            
            foreach (AdcFolder folder in rootFolderData.Folders)
            {
                _productFolderPathPresenter.AddToCollection(folder.Name, rootFolder.FolderPath);
            }
        }

		private void contentManagerService_OnUploadStatusChanged(string local_path, string web_path, ProgressInformation.ProgressType status, FileAction action_type, string email_move_source, string email_destination)
        {
			if (OnUploadStatusChanged != null)
			{
				OnUploadStatusChanged(local_path, web_path, status, action_type, email_move_source, email_destination);
			}
        }

		/// <summary>
		/// The profile is recorded before subscribers are notified, so a handler for Connected
		/// already sees the new value in GetUserProfileFolder. UserLoggedOut is never passed on.
		/// </summary>
		private void contentManagerService_OnConnectionChanged(ConnectionStatus connectionStatus)
        {
            if (connectionStatus == ConnectionStatus.Connected)
            {
                _recentUserProfile = contentManagerService.UserProfile;
            }
            if (OnConnectionChanged != null && connectionStatus != ConnectionStatus.UserLoggedOut)
            {
                OnConnectionChanged(connectionStatus);
            }
        }

        public string GetUserProfileFolder(bool preferOnline = true)
        {
            string retVal = Path.Combine(FolderLocations.AppDataFolder, (preferOnline ? _recentUserProfile : string.Empty));

            if (!Directory.Exists(retVal))
            {
                Directory.CreateDirectory(retVal);
            }
            
            return retVal;
        }

    	/// <summary>
    	/// Builds a new dictionary from PaProducts.GetProducts() on every access. The per-family
    	/// getters below index it directly, so a family that is not listed throws
    	/// KeyNotFoundException.
    	/// </summary>
    	public Dictionary<PaProductFamily, Product> Products
    	{
    		get
    		{
    			return   (from key in PaProducts.GetProducts() select new { key.Key , key.Value} ).ToDictionary(key => key.Key, value => value.Value);
    		}
    	}

        public bool IsRootFolderVisible(PaProductFamily productFamily)
        {
            return Products[productFamily].IsRootFolderVisible;
        }

        public bool EmailInstalled(PaProductFamily productFamily)
        {
            return Products[productFamily].EmailInstalled;
        }

        public bool CalendarInstalled(PaProductFamily productFamily)
        {
            return Products[productFamily].CalendarInstalled;
        }

        public static string AppendOffline(string name)
        {
            return name + OfflineSuffix;
        }

        public static string RemoveOffline(string name)
        {
            // Cuts the name at the first occurrence of the suffix, so "A (Offline) x" becomes "A";
            // a name without the suffix comes back unchanged.
            return name.Contains(OfflineSuffix) ? name.Remove(name.IndexOf(OfflineSuffix)) : name;
        }
				
        /// <summary>
        /// Turns a server-style path into an Outlook folder. The first segment is mapped from
        /// product name to item store name, and ReplaceStart is applied to the path with that name.
        /// The path is then resolved with GetFolder. Null is returned when the folder does not
        /// resolve; otherwise OnCreateFolder is raised with the folder's path.
        /// </summary>
        public IFolder MapNSEToOutlookPath(string path)
        {
            IFolder toFolder = null;

            char[] chars = { '\\' };
            string[] pathArry = path.Trim(chars).Split(chars);

            var storeName = ProductItemStoreNamePresenter.GetItemStoreNameForProductName(pathArry[0]);

            path = path.ReplaceStart(pathArry[0], storeName);
            pathArry[0] = storeName;

            // Each product's top-level folder is opened, and when its name equals the store name
            // the path start is replaced with that folder's full FolderPath. The folder is
            // disposed in the finally block whether or not it matched.
            foreach(string adcRootProduct in ProductFolderPathPresenter.Products)
            {
				var paFolder = Session.GetTopLevelFolder(adcRootProduct, true);
				try
				{
					if (paFolder != null && paFolder.Name == storeName)
					{
						pathArry[0] = storeName;
						path = path.ReplaceStart(pathArry[0], paFolder.FolderPath);
					}
				}
				finally
				{
					if (paFolder != null)
					{
						paFolder.Dispose();
					}
				}
            }

            
            toFolder = GetFolder(path);
            if ( toFolder == null )
            {
                return null;
            }
			
			OnCreateFolder(toFolder.FolderPath);

			return toFolder;
        }

        /// <summary>
        /// Decides how a drop from sourceFolder onto targetFolder proceeds. Outside a tracked
        /// target, only matter or contacts sources continue, as one decision for all items and
        /// without cloud sync. On a tracked target, calendars are skipped and contacts continue for
        /// all items. Read-only targets, product or client mismatches, and a matter dropped onto
        /// itself show a message and cancel. A matter source elsewhere becomes a per-item move or
        /// copy request.
        /// </summary>
        public ProcessAction DetermineSyncOrder(IFolder targetFolder, IFolder sourceFolder, bool multipleItems, out bool sameForAllItems, out bool syncWithCloud, out bool moveCopyRequest)
        {
            // The out values start at these defaults, which every early return keeps.
            moveCopyRequest  = false;
            sameForAllItems = false;
            syncWithCloud = true;

            if (!targetFolder.IsTrFolder)
            {
                // Sources other than matters and contacts are skipped silently, without a message.
                if(!sourceFolder.IsMatter && !sourceFolder.IsContacts)
                {
                    return ProcessAction.Skip;
                }
                sameForAllItems = true;
                syncWithCloud = false;
            }
            else
            {
                if (targetFolder.IsCalendar)
                {
                    return ProcessAction.Skip;
                }
                if (targetFolder.IsContacts)
                {
                    sameForAllItems = true;
                    return ProcessAction.Continue;
                }
                if (targetFolder.IsReadOnly)
                {
                    PaMessageBox.ShowInfo("Items can only be added to Matter folders.", ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Inbox.ThisAddIn.Error.ActionNotAllowed"), MessageBoxButtons.OK);
                    return ProcessAction.Cancel;
                }
                if (!ProductAcceptsDrop(sourceFolder, targetFolder) || !ClientAcceptsDrop(sourceFolder, targetFolder))
                {
                    PaMessageBox.ShowInfo("Cannot add item to different product or client.", ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Inbox.ThisAddIn.Error.ActionNotAllowed"), MessageBoxButtons.OK);
                    return ProcessAction.Cancel;
                }
                if(sourceFolder.IsMatter)
                {
                    if(sourceFolder.FolderPath == targetFolder.FolderPath)
                    {
                        PaMessageBox.ShowInfo(UserMessages.CannotCopyOrMoveFileToItselfError(multipleItems), ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Inbox.ThisAddIn.Error.ActionNotAllowed"), MessageBoxButtons.OK);
                        return ProcessAction.Cancel;
                    }
                    // A matter-to-matter drop asks for a move or copy decision for each item
                    // rather than one answer for all of them.
                    moveCopyRequest = true;
                    sameForAllItems = false;

                }
                else
                {
                    sameForAllItems = true;
                }
            }
            return ProcessAction.Continue;
        }

        /// <summary>
        /// Same decision as DetermineSyncOrder for an email dropped on a virtual folder. It has no
        /// calendar or contacts branch, and outside a tracked target only a matter source
        /// continues.
        /// </summary>
        public ProcessAction DetermineEmailSyncOrder(VirtualFolder vTargetFolder, IFolder sourceFolder, bool multipleItems, out bool sameForAllItems, out bool syncWithCloud, out bool moveCopyRequest)
        {
            moveCopyRequest  = false;
            sameForAllItems = false;
            syncWithCloud = true;

            if (!vTargetFolder.IsTrFolder)
            {
                if(!sourceFolder.IsMatter)
                {
                    return ProcessAction.Skip;
                }
                sameForAllItems = true;
                syncWithCloud = false;
            }
            else
            {
                if (vTargetFolder.IsReadOnly)
                {
                    PaMessageBox.ShowInfo("Items can only be added to Matter folders.", ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Inbox.ThisAddIn.Error.ActionNotAllowed"), MessageBoxButtons.OK);
                    return ProcessAction.Cancel;
                }
                if (!ProductAcceptsDrop(sourceFolder, vTargetFolder) || !ClientAcceptsDrop(sourceFolder, vTargetFolder))
                {
                    PaMessageBox.ShowInfo("Cannot add item to different product or client.", ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Inbox.ThisAddIn.Error.ActionNotAllowed"), MessageBoxButtons.OK);
                    return ProcessAction.Cancel;
                }
                if(sourceFolder.IsMatter)
                {
                    if(sourceFolder.FolderPath == vTargetFolder.FolderPath)
                    {
                        PaMessageBox.ShowInfo(UserMessages.CannotCopyOrMoveFileToItselfError(multipleItems), ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Inbox.ThisAddIn.Error.ActionNotAllowed"), MessageBoxButtons.OK);
                        return ProcessAction.Cancel;
                    }
                    moveCopyRequest = true;
                    sameForAllItems = false;

                }
                else
                {
                    sameForAllItems = true;
                }
            }
            return ProcessAction.Continue;
        }

        /// <summary>
        /// Scans "NAME:VALUE" strings, and the first whose name before the first colon is
        /// X-TRISCLIENTGROUP decides. Its last colon-separated part must equal "True" exactly. For
        /// example "X-TRISCLIENTGROUP:True" gives true, "X-TRISCLIENTGROUP:true" gives false, and
        /// no such entry gives false.
        /// </summary>
        public static bool IsClientGroup(string[] sProps)
        {
            foreach (var prop in sProps)
            {
                var propPair = prop.Split(new[] {':'});
                if (propPair.First() == PA_CLIENTGROUP)
                    return (propPair.Last() == "True");
            }
            return false;
        }

		public bool ItemAllowedInFolder(ItemType thisItem, IFolder targetFolder)
		{
            // With no source folder, the contact check that refuses public-to-private moves cannot
            // apply.
            return ItemAllowedInFolder(thisItem, targetFolder, (IFolder)null);
        }

        /// <summary>
        /// Client, root and read-only targets refuse every item. Contacts into a tracked folder are
        /// allowed only in one of the two contacts folders, and never from tracked public contacts
        /// into private contacts. A non-tracked target accepts contacts. Mail is allowed only into
        /// matter folders, and every other item type is refused.
        /// </summary>
        public bool ItemAllowedInFolder(ItemType thisItem, IFolder targetFolder, IFolder sourceFolder)
        {
            if(targetFolder.IsClient || targetFolder.IsRoot || targetFolder.IsReadOnly)
            {
                return false;
            }
                    
            switch (thisItem)
            {
                case ItemType.Contact:
                    if (targetFolder != null && targetFolder.IsTrFolder)
                    {
                        if (sourceFolder != null && sourceFolder.IsTrFolder
                            && targetFolder.Name.Equals(SlwPrivateContactsFolderName) && sourceFolder.Name.Equals(SlwContactsFolderName))
                        {
                            return false;
                        }
                        if (targetFolder.Name != SlwContactsFolderName && targetFolder.Name != SlwPrivateContactsFolderName)
                        {
                            return false;
                        }
                    }
                    return true;
                case ItemType.Appointment:
                    //Not supported: Appointment
                    return false;
                case ItemType.Document:
                    //Not supported: Document
                    return false;
                case ItemType.Journal:
                    //Not supported: Journal
                    return false;
                case ItemType.Mail:
                    if(targetFolder.IsMatter)
                    {
                        return true;
                    }
                    return false;
                case ItemType.Meeting:
                    //Not supported: Meeting
                    return false;
                case ItemType.Note:
                    //Not supported: Note
                    return false;
                case ItemType.Report:
                    //Not supported: Report
                    return false;
                case ItemType.Task:
                    //Not supported: Task
                    return false;
                default:
                    break;
            }
            return false;
		}

		/// <summary>
		/// With setvalues false the combined and received-date properties are removed. Otherwise a
		/// file name is chosen, preferring one already stored over a generated one, and the custom
		/// properties and received date are written. The item is saved in both cases.
		/// </summary>
		public void SetMailItemProperty(IMailItem mailItem, string sourceFolderPath, bool setvalues)
		{
			if (!setvalues)
			{
				mailItem.RemoveUserProperty(PA_COMBOPROPS);
				mailItem.RemoveUserProperty(PA_EMAIL_RECEIVED);
			}
			else
			{
				string filename = CreateFileName(mailItem);
				if (!string.IsNullOrWhiteSpace(mailItem.GetAnyUserProperty(PA_FILENAME)))
				{
					filename = mailItem.GetAnyUserProperty(PA_FILENAME);
				}
				mailItem.AddCustomUserProperties(filename, sourceFolderPath, "True");
				mailItem.AddUserProperty(mailItem.ReceivedDate, PA_EMAIL_RECEIVED);
			}
			mailItem.Save();
		}

        /// <summary>
        /// Takes the subject and date from the Outlook item if present, otherwise from the RDO
        /// item. A sent item uses its received time and any other item its creation time. With
        /// neither object the result is built from an empty subject and DateTime.MinValue, which
        /// gives "Untitled" and that date.
        /// </summary>
        public string CreateFileName(IMailItem item)
        {
			string subject = string.Empty;
			DateTime testDate = DateTime.MinValue;

			if (item.ItemInOutlook != null)
			{
				subject = item.ItemInOutlook.Subject;
				testDate = item.ItemInOutlook.Sent ? item.ItemInOutlook.ReceivedTime : item.ItemInOutlook.CreationTime;
			}
			else if (item.RDOItemInOutlook != null)
			{
				subject = item.RDOItemInOutlook.Subject;
				testDate = item.RDOItemInOutlook.Sent ? item.RDOItemInOutlook.ReceivedTime : item.RDOItemInOutlook.CreationTime;
			}

			return CreateFileName(subject, testDate);
        }

		/// <summary>
		/// The subject is cut to at most 100 characters, or replaced by "Untitled" when empty. The
		/// name follows the pattern title_date.msg, using the date's default ToString form, and is
		/// then passed through ContentManagerService.CleanFileName. RemoveDuplicates depends on
		/// this "_" plus date pattern when it strips and rebuilds names.
		/// </summary>
		public string CreateFileName(string subject, DateTime date)
		{
			var title = "Untitled";
			if (!string.IsNullOrEmpty(subject))
			{
				title = subject.Length < 100 ? subject : subject.Substring(0, 100);
			}

			return ContentManagerService.CleanFileName(string.Format("{0}_{1}.msg", title, date.ToString()));
		}

        /// <summary>
        /// A drop is allowed when either folder is null or has no root name, or when both root
        /// names map to the same product family. Different families return false, and an exception
        /// during the mapping is logged and also returns false.
        /// </summary>
        public bool ProductAcceptsDrop(IFolder source, IFolder target)
        {
			try
			{
				var sourceProduct = source == null ? string.Empty : source.GetRootName;
				var targetProduct = target == null ? string.Empty : target.GetRootName;
				if (string.IsNullOrEmpty(sourceProduct) || string.IsNullOrEmpty(targetProduct))
				{
					return true; //Allow to proceed...
				}

				var sourceProductFamily = ProductItemStoreNamePresenter.GetProductFamilyForItemStoreName(sourceProduct);
				var targetProductFamily = ProductItemStoreNamePresenter.GetProductFamilyForItemStoreName(targetProduct);

				if (sourceProductFamily == targetProductFamily)
				{
					return true;
				}
			}
			catch (Exception e)
			{
				Context.Current.Logger.Error("Error trying to get value for ProductAcceptsDrop.", e);
			}

			return false;
        }

        /// <summary>
        /// Same rule for a virtual target folder, except that exceptions are swallowed without
        /// logging and end in false.
        /// </summary>
        public bool ProductAcceptsDrop(IFolder source, VirtualFolder vTargetFolder)
        {
			try
			{
				var sourceProduct = source == null ? string.Empty : source.GetRootName;
				var targetProduct = vTargetFolder == null ? string.Empty : vTargetFolder.GetRootName;
				if (string.IsNullOrEmpty(sourceProduct) || string.IsNullOrEmpty(targetProduct))
				{
					return true; //Allow to proceed...
				}

				var sourceProductFamily = ProductItemStoreNamePresenter.GetProductFamilyForItemStoreName(sourceProduct);
				var targetProductFamily = ProductItemStoreNamePresenter.GetProductFamilyForItemStoreName(targetProduct);

				if (sourceProductFamily == targetProductFamily)
				{
					return true;
				}
			}
			catch
			{
			}

			return false;
        }

        /// <summary>
        /// A drop is allowed when the target's product accepts documents from other clients.
        /// Otherwise it is allowed when either root client name is empty or both are equal. A null
        /// target makes GetProduct throw, and that exception, like any other here, is logged and
        /// returns false.
        /// </summary>
        public bool ClientAcceptsDrop(IFolder sourceFolder, IFolder targetFolder)
        {
			try
			{
				string targetClientName = targetFolder != null ? targetFolder.GetRootClientName : string.Empty;
			
				if(GetProduct(targetFolder).AcceptsOtherClientDocs)
				{
					return true;
				}

				string sourceClientName = sourceFolder != null ? sourceFolder.GetRootClientName : string.Empty;
			
				if (string.IsNullOrEmpty(sourceClientName) || string.IsNullOrEmpty(targetClientName) || sourceClientName == targetClientName)
				{
					return true; //Allow to proceed...
				}

				return false;
			}
			catch (Exception e)
			{
				Context.Current.Logger.Error("Error trying to get value for ProductAcceptsDrop.", e);
			}

			return false;
        }

        /// <summary>
        /// Same rule for a virtual target folder, except that exceptions are swallowed without
        /// logging.
        /// </summary>
        public bool ClientAcceptsDrop(IFolder sourceFolder, VirtualFolder vTargetFolder)
        {
			try
			{
				string targetClientName = vTargetFolder != null ? vTargetFolder.GetRootClientName : string.Empty;

				if(GetProduct(vTargetFolder).AcceptsOtherClientDocs)
				{
					return true;
				}

				string sourceClientName = sourceFolder != null ? sourceFolder.GetRootClientName : string.Empty;

				if (string.IsNullOrEmpty(sourceClientName) || string.IsNullOrEmpty(targetClientName) || sourceClientName == targetClientName)
				{
					return true; //Allow to proceed...
				}

				return false;
			}
			catch
			{
			}

			return false;
        }

        /// <summary>
        /// Looks up the product from the folder's root name, taken as an item store name.
        /// </summary>
        public Product GetProduct(IFolder folder)
        {
            string productName = folder.GetRootName;

            return ProductItemStoreNamePresenter.GetProductForItemStoreName(productName);
        }

        public Product GetProduct(VirtualFolder folder)
        {
			string productName = folder.GetRootName;

			return ProductItemStoreNamePresenter.GetProductForItemStoreName(productName);
        }

        /// <summary>
        /// Keeps the distinct requests, then renames every request after the first in each group
        /// that shares a Destination. Each such duplicate drops its "_date" part, gets a running
        /// number prefixed and is renamed through CreateFileName. Its source file is copied under
        /// the new name, and both paths are rewritten before it is added. For example the second
        /// and third requests for "Hi_D.msg" become "0Hi_D.msg" and "1Hi_D.msg".
        /// </summary>
        public List<FileMoveRequest> RemoveDuplicates(List<FileMoveRequest> requests)
        {

            var comparer = new FileMoveRequestComparer();
            var finalResult = requests.Distinct(comparer).ToList();

            // Requests are grouped by Destination only, and Skip(1) leaves the first request of
            // each group unchanged.
            var duplicateRequests = requests.GroupBy(s => s.Destination).ToList().SelectMany(grp => grp.Skip(1));

            int duplicateCount = 0;
            foreach (var duplicateRequest in duplicateRequests)
            {
                //create new file name
                var fileName = Path.GetFileNameWithoutExtension(duplicateRequest.Destination);
                var creationDateString = ContentManagerService.CleanFileName(duplicateRequest.CreationDate.ToString());
                fileName = fileName.Replace("_" + creationDateString, "");
                var newFileName = CreateFileName(duplicateCount + fileName, duplicateRequest.CreationDate);

                //make a copy of the source file 
                var temporaryDir = Path.GetDirectoryName(duplicateRequest.Source);
                // The copy sits next to the original source and overwrites any file already at
                // that name.
                System.IO.File.Copy(duplicateRequest.Source, System.IO.Path.Combine(temporaryDir, newFileName), true);

                //replace request's paths with the new file's paths
                duplicateRequest.Destination = System.IO.Path.Combine(Path.GetDirectoryName(duplicateRequest.Destination), newFileName);
                duplicateRequest.Source = System.IO.Path.Combine(temporaryDir, newFileName);

                finalResult.Add(duplicateRequest);
                // The counter keeps running across groups, so prefixes are unique over the whole
                // call.
                duplicateCount++;
            }
            return finalResult;
        }

        /// <summary>
        /// Uses the Uri as a format string with the transfer token as its {0} argument, then opens
        /// the browser on the result. An empty Uri throws ArgumentNullException and an empty token
        /// throws Exception, each carrying a translated message.
        /// </summary>
        public void NavigateToUriWithTranferToken(string Uri)
        {
            if (string.IsNullOrEmpty(Uri))
            {
                throw new ArgumentNullException(ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Inbox.Presenter.UrlMissing"));
            }

            string token = contentManagerService.GetTransferToken();
            if (string.IsNullOrEmpty(token))
            {
                throw new Exception(ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Inbox.Preesenter.ToeknMissing"));
            }

            CommonUtils.LaunchBrowser(string.Format(Uri, token));            
        }

        [DllImport("Wininet.dll", ExactSpelling = true, SetLastError = true)]
        private static extern bool InternetGetConnectedState(out uint lpdwFlags, uint dwReserved);

		/// <summary>
		/// Tries a COM component, found by its CLSID, and reads its IsConnectedToInternet property
		/// through late binding. Any failure along the way, such as an unregistered class or a
		/// failing call or cast, falls back to the WinINet connected-state call. The COM instance
		/// is released in finally even if it was never created.
		/// </summary>
		public bool IsInternetAvailable()
		{
			bool retVal;
			object CNCOMInstance = null;
			try
			{
				Guid clsidCNCOMInstance = new Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B");
				Type tCNCOMInstance = Type.GetTypeFromCLSID(clsidCNCOMInstance, true);
				CNCOMInstance = Activator.CreateInstance(tCNCOMInstance);
				retVal = (bool)tCNCOMInstance.InvokeMember("IsConnectedToInternet", BindingFlags.GetProperty, null, CNCOMInstance, new object[] { });
			}
			catch
			{
				uint flags;
				retVal = InternetGetConnectedState(out flags, 0);
			}
			finally
			{
				ComHelper.ReleaseComObj(CNCOMInstance);
			}
			return retVal;
		}

        public bool ContactsInstalled(PaProductFamily productFamily)
        {
            return Products[productFamily].ContactsInstalled;
        }

        /// <summary>
        /// Returns null when the root folder is missing; otherwise it opens or creates the public
        /// or private contacts child and disposes the root. The family passed to GetFolderName does
        /// not change the contacts names. The caller owns the returned folder.
        /// </summary>
        public IFolder GetOrCreateContactsFolder(string rootFolderName, bool isPublicContacts)
        {
            IFolder contactsFolder = null;

            IFolder rootFolder = Session.GetTopLevelFolder(rootFolderName);
            if (rootFolder != null)
            {
                var folderType = isPublicContacts ? FolderType.Contacts : FolderType.ContactsPrivate;
                var folderName = GetFolderName(folderType, PaProductFamily.BluShield);
                if (rootFolder.ChildFolderExists(folderName))
                {
                    contactsFolder = rootFolder.GetChildFolder(folderName);
                }
                else
                {
                    contactsFolder = rootFolder.CreateChildFolder(folderName, FolderContent.Contacts);
                }
                rootFolder.Dispose();
            }

            return contactsFolder;
        }

        /// <summary>
        /// Like GetOrCreateContactsFolder but never creates the folder; what comes back for a
        /// missing child depends on GetChildFolder.
        /// </summary>
        public IFolder GetContactsFolder( string rootFolderName, bool isPublicContacts )
        {
            IFolder contactsFolder = null;

            IFolder rootFolder = Session.GetTopLevelFolder( rootFolderName );
            if ( rootFolder != null )
            {
                var folderType = isPublicContacts ? FolderType.Contacts : FolderType.ContactsPrivate;
                var folderName = GetFolderName( folderType, PaProductFamily.BluShield );
                contactsFolder = rootFolder.GetChildFolder( folderName );
                rootFolder.Dispose();
            }

            return contactsFolder;
        }
        
        /// <summary>
        /// Every X-UID or ETag in the text is first renamed to X-TRUID, case-insensitively and
        /// wherever it occurs, which undoes the rename made by AppendPropertiesToFile. The matching
        /// lines are then collected. In multiline mode "$" stops before "\n", so the trailing "\r"
        /// is trimmed; for example "X-UID:42\r\n" yields "X-TRUID:42".
        /// </summary>
        public string[] ReadPropsFromVCardData(string sVCardData)
        {
            var listToReturn = new List<string>();
            sVCardData = Regex.Replace(sVCardData, @"X\-UID|ETag", PA_UID, RegexOptions.IgnoreCase);
            var regexObj = new Regex(ContactsCustomPropsRegex, RegexOptions.Multiline);
            var matches = regexObj.Matches(sVCardData);
            for (int i = 0; i < matches.Count; i++)
            {
                listToReturn.Add(matches[i].Value.TrimEnd("\r"));
            }
            return listToReturn.ToArray();
        }
        
        /// <summary>
        /// Reads the whole file and returns the property lines found by ReadPropsFromVCardData;
        /// this method writes nothing back to the file.
        /// </summary>
        public string[] ReadAndRemoveProperties(string sFilepath)
        {
            string fileContent = String.Empty;
            using (var reader = new StreamReader(sFilepath))
            {
                fileContent = reader.ReadToEnd();
            }
            return ReadPropsFromVCardData(fileContent);
        }

		public string GetAdcPathForContactPath(string path, string filename)
		{
			// The contact's file name gets ".vcf" before conversion, so "Smith" becomes
			// "...\Smith.vcf".
			return GetAdcPathForOutlookPath(path, filename + ".vcf");
		}

		/// <summary>
		/// Opens or creates the private contacts folder that sits beside targetFolder under the
		/// same parent; the parent is disposed when the using block ends.
		/// </summary>
		public IFolder PrivateContactFolder(IFolder targetFolder)
		{
			using (IFolder parent = targetFolder.Parent)
			{
				return parent.GetOrCreateChildFolder("Contacts - Private", FolderContent.Contacts);
			}
		}

		/// <summary>
		/// Opens or creates the public contacts folder beside targetFolder under the same parent,
		/// which is disposed afterwards.
		/// </summary>
		public IFolder PublicContactFolder(IFolder targetFolder)
		{
			using (IFolder parent = targetFolder.Parent)
			{
				return parent.GetOrCreateChildFolder("Contacts - Public", FolderContent.Contacts);
			}
		}
    }
}
