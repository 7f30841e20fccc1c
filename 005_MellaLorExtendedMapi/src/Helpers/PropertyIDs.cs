using System;

namespace MellaLor.ExtendedMapi.Helpers
{
	/// <summary>
	/// Summary description for PropertyIDs.
	/// </summary>
	internal struct PropertyIDs
	{
		// Create MAPI defined PropertyIDs
		private static uint PROP(uint id, uint type)
		{
			// Builds a MAPI property tag with the property id in the high 16 bits and the value
			// type in the low 16 bits. For example, PROP(0x0037, 0x001F) gives 0x0037001F. The id
			// must fit in 16 bits, because any higher bits are shifted out of the uint and lost.
			uint x = id<<16;
			// The type must stay within 0xFFFF. A wider value would be ORed into the id half and
			// change which property the tag names.
			x |= type;
			return x;
		}

		/// <summary>
		/// Value Types
		/// </summary>
		public static uint PT_SHORT = 0x0002;
		/// <summary>
		/// These type fields are initialized in the order they are written, before the tag fields
		/// below read them. If a tag field were moved above the type it uses, it would read 0 as
		/// the type.
		/// </summary>
		public static uint PT_LONG = 0x0003;
		public static uint PT_FLOAT = 0x0004;
		public static uint PT_DOUBLE = 0x0005;
		public static uint PT_CURRENCY = 0x0006;
		public static uint PT_APPTIME = 0x0007;
		public static uint PT_ERROR = 0x000A;
		public static uint PT_BOOLEAN = 0x000B;
		public static uint PT_OBJECT = 0x000D;
		public static uint PT_LONGLONG = 0x0014;
		public static uint PT_STRING8 = 0x001E;
		public static uint PT_UNICODE = 0x001F;
		public static uint PT_SYSTIME = 0x0040;
		public static uint PT_CLSID = 0x0048;
		public static uint PT_BINARY = 0x0102;
		/// <summary>
		/// Each multi-valued type is its single-valued type with 0x1000 set. For example, 0x1003 is
		/// 0x1000 | PT_LONG.
		/// </summary>
		public static uint PT_MV_LONG = 0x1003;
		public static uint PT_MV_I8 = 0x1014;
		public static uint PT_MV_SHORT = 0x1002;
		public static uint PT_MV_STRING8 = 0x101E;
		public static uint PT_MV_UNICODE = 0x101F;
		public static uint PT_MV_SYSTIME = 0x1040;
		public static uint PT_MV_CLSID = 0x1048;
		public static uint PT_MV_BINARY = 0x1102;
		public static uint PT_MV_CURRENCY = 0x1006;
		public static uint PT_MV_R4 = 0x1004;
		public static uint PT_MV_R8 = 0x1005;
		public static uint PT_MV_APPTIME = 0x1007;

		// PR_ALTERNATE_RECIPIENT_ALLOWED (TRUE if forwarding allowed)
		public static uint PR_ALTERNATE_RECIPIENT_ALLOWED = PROP(0x0002,PT_BOOLEAN); 

		// PR_ORIGINATOR_DELIVERY_REPORT_REQUESTED (TRUE if report requested)
		public static uint PR_ORIGINATOR_DELIVERY_REPORT_REQUESTED = PROP(0x0023,PT_BOOLEAN); 

		// PR_READ_RECEIPT_REQUESTED (TRUE if report requested)
		public static uint PR_READ_RECEIPT_REQUESTED = PROP(0x0029,PT_BOOLEAN);

		// PR_SENSITIVITY
		public static uint PR_SENSITIVITY = PROP(0x0036,PT_LONG);

		// PR_SUBJECT
		public static uint PR_SUBJECT_W = PROP(0x0037,PT_UNICODE); 

		// PR_CLIENT_SUBMIT_TIME (systime value)
		public static uint PR_CLIENT_SUBMIT_TIME = PROP(0x0039,PT_SYSTIME); 

		// PR_SENT_REPRESENTING_SEARCH_KEY (search key optionally present)
		public static uint PR_SENT_REPRESENTING_SEARCH_KEY = PROP(0x003b,PT_BINARY); 

		// PR_SENT_REPRESENTING_ENTRYID (entry id optionally present)
		public static uint PR_SENT_REPRESENTING_ENTRYID = PROP(0x0041,PT_BINARY); 

		// PR_SENT_REPRESENTING_NAME
		public static uint PR_SENT_REPRESENTING_NAME = PROP(0x0042,PT_UNICODE);

		/// <summary>
		/// Built from the same id and type as PR_SENT_REPRESENTING_NAME, so both names give the tag
		/// 0x0042001F.
		/// </summary>
		public static uint PR_SENT_REPRESENTING_NAME_W = PROP(0x0042,PT_UNICODE); 

		// PR_MESSAGE_TO_ME (computed on ST_MESSAGE_RECIPS)
		public static uint PR_MESSAGE_TO_ME = PROP(0x0057,PT_BOOLEAN); 

		// PR_MESSAGE_CC_ME (computed on ST_MESSAGE_RECIPS)
		public static uint PR_MESSAGE_CC_ME = PROP(0x0058,PT_BOOLEAN); 

		// PR_MESSAGE_RECIP_ME (computed on ST_MESSAGE_RECIPS)
		public static uint PR_MESSAGE_RECIP_ME = PROP(0x0059,PT_BOOLEAN); 

		// PR_START_DATE (systime value minutes)
		public static uint PR_START_DATE = PROP(0x0060,PT_SYSTIME); 

		// PR_END_DATE (systime value minutes)
		public static uint PR_END_DATE = PROP(0x0061,PT_SYSTIME); 

		// PR_OWNER_APPT_ID (long message id of owner opened copy)
		public static uint PR_OWNER_APPT_ID = PROP(0x0062,PT_LONG); 

		// PR_RESPONSE_REQUESTED (TRUE if response requested)
		public static uint PR_RESPONSE_REQUESTED = PROP(0x0063,PT_BOOLEAN); 

		// PR_SENT_REPRESENTING_ADDRTYPE
		public static uint PR_SENT_REPRESENTING_ADDRTYPE_W = PROP(0x0064,PT_UNICODE); 

		// PR_SENT_REPRESENTING_EMAIL_ADDRESS
		public static uint PR_SENT_REPRESENTING_EMAIL_ADDRESS_W = PROP(0x0065,PT_UNICODE); 

		// PR_MESSAGE_CLASS
		public static uint PR_MESSAGE_CLASS = PROP(0x001A, PT_UNICODE);

		// PR_REPLY_REQUESTED
		public static uint PR_REPLY_REQUESTED = PROP(0x0C17, PT_BOOLEAN);

		// PR_SENDER_ENTRYID
		public static uint PR_SENDER_ENTRYID = PROP(0x0C19,PT_BINARY);

		// PR_SENDER_NAME
		public static uint PR_SENDER_NAME_W = PROP(0x0C1A,PT_UNICODE); 

		// PR_SENDER_SEARCH_KEY (search key optionally)
		public static uint PR_SENDER_SEARCH_KEY = PROP(0x0C1D,PT_BINARY); 

		// PR_SENDER_ADDRTYPE
		public static uint PR_SENDER_ADDRTYPE_W = PROP(0x0C1E,PT_UNICODE); 

		// PR_SENDER_EMAIL_ADDRESS
		public static uint PR_SENDER_EMAIL_ADDRESS_W = PROP(0x0C1F,PT_UNICODE); 

		// Message Format Properties are Specific to Message Store Providers
		// PR_DELETE_AFTER_SUBMIT (TRUE ==> delete after submit)
		public static uint PR_DELETE_AFTER_SUBMIT = PROP(0x0E01,PT_BOOLEAN); 

		// PR_DISPLAY_BCC -- primary blind-copy recipient display line
		public static uint PR_DISPLAY_BCC = PROP(0x0E02,PT_UNICODE); 

		// PR_DISPLAY_CC -- primary copy recipient display line
		public static uint PR_DISPLAY_CC = PROP(0x0E03,PT_UNICODE); 

		// PR_DISPLAY_TO -- primary (only) recipient display line
		public static uint PR_DISPLAY_TO = PROP(0x0E04,PT_UNICODE); 

		// PR_MESSAGE_FLAGS
		public static uint PR_MESSAGE_FLAGS = PROP(0x0E07,PT_LONG);

        // PR_PARENT_ENTRYID
        public static uint PR_PARENT_ENTRYID = PROP(0x0E09,PT_BINARY);

        // PR_MESSAGE_RECIPIENTS
        public static uint PR_MESSAGE_RECIPIENTS = PROP(0x0E12,PT_OBJECT);

        // PR_MESSAGE_ATTACHMENTS
        public static uint PR_MESSAGE_ATTACHMENTS = PROP(0x0E13,PT_OBJECT);

		// PR_MSG_STATUS
		public static uint PR_MSG_STATUS = PROP(0x0E17,PT_LONG);


        // PR_HAS_ATTACH
        public static uint PR_HAS_ATTACH = PROP(0x0E1B,PT_BOOLEAN);

        // PR_NORMALIZED_SUBJECT
        public static uint PR_NORMALIZED_SUBJECT_W = PROP(0x0E1D,PT_UNICODE);

        // PR_ATTACH_SIZE (long, bytes of data)
        public static uint PR_ATTACH_SIZE = PROP(0x0E20,PT_LONG); 

        // PR_ATTACH_NUM
        public static uint PR_ATTACH_NUM= PROP(0x0E21,PT_LONG); 

        // PR_ACCESS (long msg store access mask)
        public static uint PR_ACCESS = PROP(0x0FF4,PT_LONG); 

        // PR_ROW_TYPE (long TBLROW_ {LEAF | EMPTY} code)
        public static uint PR_ROW_TYPE = PROP(0x0FF5,PT_LONG); 

        // PR_INSTANCE_KEY (binary unique row identifier)
        public static uint PR_INSTANCE_KEY = PROP(0x0FF6,PT_BINARY); 

        // PR_ACCESS_LEVEL (long simplified access mask)
        public static uint PR_ACCESS_LEVEL = PROP(0x0FF7,PT_LONG); 

        // PR_MAPPING_SIGNATURE (binary signature of addrbook)
        public static uint PR_MAPPING_SIGNATURE = PROP(0x0FF8,PT_BINARY); 

        // PR_RECORD_KEY (binary unique obj identifier)
        public static uint PR_RECORD_KEY = PROP(0x0FF9,PT_BINARY); 

        // PR_STORE_RECORD_KEY (binary system identifier)
        public static uint PR_STORE_RECORD_KEY = PROP(0x0FFA,PT_BINARY); 

        // PR_STORE_ENTRYID (binary system identifier for store)
        public static uint PR_STORE_ENTRYID = PROP(0x0FFB,PT_BINARY); 

        // PR_OBJECT_TYPE (long object type code, e.g., MAPI_MAILUSER)
        public static uint PR_OBJECT_TYPE = PROP(0x0FFE,PT_LONG); 

        // PR_ENTRYID (binary unique obj identifier)
        public static uint PR_ENTRYID = PROP(0x0FFF,PT_BINARY); 

        // PR_BODY -- UNICODE - message body
        public static uint PR_BODY_W = PROP(0x1000,PT_UNICODE); 

        // PR_BODY -- not writeable
        public static uint PR_BODY = PROP(0x1000,PT_UNICODE); 

        // PR_BODY -- ERROR - retrieval error for body stream 
        public static uint PR_BODY_AS_ERROR = PROP(0x1000,PT_ERROR); 

        // PR_RTF_COMPRESSED -- message body in rtf (compressed)
        public static uint PR_RTF_COMPRESSED = PROP(0x1009,PT_BINARY); 

        // PR_RTF_COMPRESSED -- ERROR body as ERROR
        public static uint PR_RTF_COMPRESSED_AS_ERROR = PROP(0x1009,PT_ERROR);

		// PR_INTERNET_MESSAGE_ID
		public static uint PR_INTERNET_MESSAGE_ID = PROP(0x1035,PT_UNICODE);

        // PR_ICON_INDEX
        public static uint PR_ICON_INDEX = PROP(0x1080,PT_LONG);

        // PR_LAST_VERB_EXECUTED
        public static uint PR_LAST_VERB_EXECUTED = PROP(0x1081,PT_LONG);

        // PR_LAST_VERB_EXECUTION_TIME
        public static uint PR_LAST_VERB_EXECUTED_TIME = PROP(0x1082,PT_SYSTIME);

        // PR_HIDDEN (TRUE if the object should be hidden from view)
        public static uint PR_HIDDEN = PROP(0x10F4,PT_BOOLEAN); 
        /// <summary>
        /// Copies the value PR_HIDDEN has when this line runs. It depends on PR_HIDDEN being
        /// declared above it; moved above, it would copy 0.
        /// </summary>
        public static uint PR_ATTR_HIDDEN = PR_HIDDEN; 

        // Display properties for a folder or address book container
        // PR_DISPLAY_NAME, the name for display
        public static uint PR_DISPLAY_NAME = PROP(0x3001,PT_UNICODE); 

        // PR_COMMENT, a comment to describe an object
        public static uint PR_COMMENT = PROP(0x3004,PT_UNICODE); 

        // PR_DEPTH, depth in the hierarchy, if applicable
        public static uint PR_DEPTH = PROP(0x3005,PT_LONG); 

        // PR_CREATION_TIME, the time the receiving provider received the message
        public static uint PR_CREATION_TIME = PROP(0x3007,PT_SYSTIME); 

        // PR_LAST_MODIFICATION_TIME
        public static uint PR_LAST_MODIFICATION_TIME = PROP(0x3008,PT_SYSTIME); 

        // PR_SEARCH_KEY
        public static uint PR_SEARCH_KEY = PROP(0x300B,PT_BINARY); 

        // PR_STORE_SUPPORT_MASK, what parts of IMsgStore does store support,
        // (from mapiguid.h)
        public static uint PR_STORE_SUPPORT_MASK = PROP(0x340D,PT_LONG); 

        // PR_STORE_UNICODE_SUPPORT_MASK, supported only by Unicode-enabled
        // MAPI store providers beginning with Microsoft Exchange Server 5.5
        public static uint PR_STORE_UNICODE_SUPPORT_MASK = PROP(0x340F,PT_LONG); 

        // PR_MDB_PROVIDER, identifies the service provider for message stores
        public static uint PR_MDB_PROVIDER = PROP(0x3414,PT_BINARY);

        // PR_MESSAGE_SIZE
        public static uint PR_MESSAGE_SIZE = PROP(0x0E08, PT_LONG);

		// folder wastebasket flags... see winmail
        public static uint PR_FOLDER_TYPE = PROP(0x3601,PT_LONG);

		// distribution list properties
        public static uint PR_CONTENT_COUNT = PROP(0x3602,PT_LONG);
        /// <summary>
        /// The content count fields are 32-bit longs.
        /// </summary>
        public static uint PR_CONTENT_UNREAD = PROP(0x3603,PT_LONG);
        /// <summary>
        /// Object tags name sub-objects or tables that are opened, not values that are read.
        /// </summary>
        public static uint PR_SEARCH = PROP(0x3607,PT_OBJECT);
        public static uint PR_SELECTABLE = PROP(0x3609,PT_BOOLEAN);
        public static uint PR_SUBFOLDERS = PROP(0x360A,PT_BOOLEAN);
        public static uint PR_STATUS = PROP(0x360B,PT_LONG);
        /// <summary>
        /// The hierarchy, contents and associated contents tags are object tags that are opened as
        /// tables.
        /// </summary>
        public static uint PR_CONTAINER_HIERARCHY = PROP(0x360E,PT_OBJECT);
        public static uint PR_CONTAINER_CONTENTS = PROP(0x360F,PT_OBJECT);
        public static uint PR_FOLDER_ASSOCIATED_CONTENTS = PROP(0x3610,PT_OBJECT);
        /// <summary>
        /// A Unicode string tag giving 0x3613001F.
        /// </summary>
        public static uint PR_CONTAINER_CLASS = PROP(0x3613,PT_UNICODE);
        public static uint PR_DEFAULT_VIEW_ENTRYID = PROP(0x3616,PT_BINARY);
        public static uint PR_ASSOC_CONTENT_COUNT = PROP(0x3617,PT_LONG);

		/// <summary>
		/// The parentheses around the id do not change the result. This gives 0x36DA0102.
		/// </summary>
		public static uint PR_EXTENDED_FOLDER_FLAGS = PROP((0x36DA), PT_BINARY);
		public static uint PR_REM_ONLINE_ENTRYID = PROP((0x36D5), PT_BINARY);
		public static uint PR_REM_OFFLINE_ENTRYID = PROP((0x36D6), PT_BINARY);

        // Attachment properties.
        public static uint PR_ATTACH_DATA_BIN = PROP(0x3701,PT_BINARY);
        /// <summary>
        /// Typed as binary here and not as a string, giving 0x37020102.
        /// </summary>
        public static uint PR_ATTACH_ENCODING = PROP(0x3702,PT_BINARY); 
        public static uint PR_ATTACH_EXTENSION = PROP(0x3703,PT_UNICODE);
        public static uint PR_ATTACH_FILENAME_W = PROP(0x3704,PT_UNICODE); 
        /// <summary>
        /// The attach method is a 32-bit long.
        /// </summary>
        public static uint PR_ATTACH_METHOD = PROP(0x3705,PT_LONG); 
        public static uint PR_ATTACH_LONG_FILENAME_W = PROP(0x3707,PT_UNICODE); 
        public static uint PR_ATTACH_PATHNAME = PROP(0x3708,PT_UNICODE); 
        /// <summary>
        /// The rendering data is raw bytes.
        /// </summary>
        public static uint PR_ATTACH_RENDERING = PROP(0x3709,PT_BINARY);
        public static uint PR_ATTACH_TAG = PROP(0x370A,PT_BINARY); 
        public static uint PR_RENDERING_POSITION = PROP(0x370B,PT_LONG); 
        public static uint PR_ATTACH_LONG_PATHNAME = PROP(0x370D,PT_UNICODE);
		/// <summary>
		/// The attach flags are a 32-bit long under id 0x3714.
		/// </summary>
		public static uint PR_ATTACH_FLAGS = PROP(0x3714,PT_LONG);

        // PR_DISPLAY_TYPE (mailuser, distlist, forum, agent, etc.)
        public static uint PR_DISPLAY_TYPE = PROP(0x3900,PT_LONG);

        // PR_FOLDER_CHILD_COUNT
        public static uint PR_FOLDER_CHILD_COUNT = PROP(0x6638,PT_LONG);

        // Computed common property -- where saved, if different from
        // PR_ENTRYID
        public static uint PR_LONGTERM_ENTRYID_FROM_TABLE = PROP(0x6670,PT_BINARY);

        // Extended properties:
        public static uint PA_ITEM_IDENTIFIER = PROP(0x6690,PT_UNICODE);
        /// <summary>
        /// Paired with PA_ITEM_IDENTIFIER. It is a Unicode string tag under id 0x6691, giving
        /// 0x6691001F.
        /// </summary>
        public static uint PA_ITEM_PARENT_IDENTIFIER = PROP(0x6691,PT_UNICODE);

		// Calendar meeting attachment properties
		public static uint PR_EXCEPTIONENDTIME = PROP(0x7FFC, PT_SYSTIME);
		/// <summary>
		/// These tags use ids 0x7FF9 to 0x7FFF, just below the 0x8000 named range.
		/// </summary>
		public static uint PR_EXCEPTIONREPLACETIME = PROP(0x7FF9, PT_SYSTIME);
		public static uint PR_ATTACHMENT_LINKID = PROP(0x7FFA, PT_LONG);
		public static uint PR_EXCEPTIONSTARTTIME = PROP(0x7FFB, PT_SYSTIME);
		public static uint PR_ATTACHMENT_FLAGS = PROP(0x7FFD, PT_LONG);
		/// <summary>
		/// A Boolean tag giving 0x7FFE000B.
		/// </summary>
		public static uint PR_ATTACHMENT_HIDDEN = PROP(0x7FFE, PT_BOOLEAN);
		public static uint PR_ATTACHMENT_CONTACTPHOTO = PROP(0x7FFF, PT_BOOLEAN);

		// Appointment Properties from PIM_PSPUB.H
		// ---- specifier logon support:
		public static uint PR_CRAWLSUPPORTMASK = PROP(0x8100,PT_LONG);
		/// <summary>
		/// Ids from 0x8000 upward fall in the range MAPI sets aside for named properties. Here they
		/// are fixed numbers rather than names resolved per store.
		/// </summary>
		public static uint PR_DAYOFMONTH = PROP(0x8101,PT_LONG);
		public static uint PR_ICALENDARDAYOFWEEKMASK = PROP(0x8102,PT_LONG);
		public static uint PR_OCCURRENCES = PROP(0x8103,PT_LONG);
		public static uint PR_MONTHOFYEAR = PROP(0x8104,PT_LONG);
		public static uint PR_NOENDDATEFLAG = PROP(0x8105,PT_BOOLEAN);
		public static uint PR_RECURRENCEDURATION = PROP(0x8106,PT_LONG);
		public static uint PR_REMINDERDELTA = PROP(0x8107,PT_LONG);
		/// <summary>
		/// The reminder time tags hold FILETIME values, while PR_REMINDERDELTA is a long.
		/// </summary>
		public static uint PR_REMINDERTIME = PROP(0x8108,PT_SYSTIME);
		public static uint PR_REMINDERSET = PROP(0x8109,PT_BOOLEAN);
		public static uint PR_REMINDERTIMETIME = PROP(0x810A,PT_SYSTIME);
		public static uint PR_REMINDERTIMEDATE = PROP(0x810B,PT_SYSTIME);
		/// <summary>
		/// A Boolean tag giving 0x810C000B.
		/// </summary>
		public static uint PR_PRIVATE = PROP(0x810C,PT_BOOLEAN);
		public static uint PR_AGINGDONTAGEME = PROP(0x810D,PT_BOOLEAN);
		public static uint PR_SIDEEFFECTS = PROP(0x810E,PT_LONG);
		public static uint PR_REMOTESTATUS = PROP(0x810F,PT_LONG);
		public static uint PR_SMARTNOATTACH = PROP(0x8110,PT_BOOLEAN);
		public static uint PR_COMMONSTART = PROP(0x8111,PT_SYSTIME);
		public static uint PR_COMMONEND = PROP(0x8112,PT_SYSTIME);
		public static uint PR_TASKMODE = PROP(0x8113,PT_LONG);
		public static uint PR_SNIFFSTATE = PROP(0x8115,PT_LONG);
		public static uint PR_REMINDEROVERRIDE = PROP(0x8116,PT_BOOLEAN);
		public static uint PR_REMINDERTYPE = PROP(0x8117,PT_LONG);
		public static uint PR_REMINDERPLAYSOUND = PROP(0x8118,PT_BOOLEAN);
		/// <summary>
		/// A Unicode string tag under id 0x8119.
		/// </summary>
		public static uint PR_REMINDERFILEPARAM = PROP(0x8119,PT_UNICODE);
		public static uint PR_VERBSTREAM = PROP(0x811A,PT_BINARY);
		public static uint PR_VERBRESPONSE = PROP(0x811B,PT_UNICODE);
		public static uint PR_BILLINGINFORMATION = PROP(0x811E,PT_UNICODE);
		public static uint PR_NONSENDABLETO = PROP(0x811F,PT_UNICODE);
		public static uint PR_NONSENDABLECC = PROP(0x8120,PT_UNICODE);
		public static uint PR_NONSENDABLEBCC = PROP(0x8121,PT_UNICODE);
		/// <summary>
		/// A multi-valued Unicode tag, so the value is an array of strings. It gives 0x8122101F.
		/// </summary>
		public static uint PR_COMPANIES = PROP(0x8122,PT_MV_UNICODE);
		public static uint PR_CONTACTS = PROP(0x8123,PT_MV_UNICODE);
		/// <summary>
		/// A multi-valued long tag, so the value is an array of 32-bit integers. It gives
		/// 0x81241003.
		/// </summary>
		public static uint PR_NONSENDTOTRACKSTATUS = PROP(0x8124,PT_MV_LONG);
		public static uint PR_NONSENDCCTRACKSTATUS = PROP(0x8125,PT_MV_LONG);
		public static uint PR_NONSENDBCCTRACKSTATUS = PROP(0x8126,PT_MV_LONG);
		public static uint PR_CURRENTVERSION = PROP(0x8127,PT_LONG);
		/// <summary>
		/// A Unicode string that pairs with the long PR_CURRENTVERSION.
		/// </summary>
		public static uint PR_CURRENTVERSIONNAME = PROP(0x8128,PT_UNICODE);
		public static uint PR_REMINDERSIGNALTIME = PROP(0x8129,PT_SYSTIME);

		// these three entryids are used by the JournalFolder handling of DocFile Objects and E-mail Objects
		public static uint PR_USETNEF = PROP(0x812E,PT_BOOLEAN);
		/// <summary>
		/// A binary tag, so the value is read and written as a byte array.
		/// </summary>
		public static uint PR_CONTACTLINKSEARCHKEY = PROP(0x812F,PT_BINARY);
		public static uint PR_CONTACTLINKENTRY = PROP(0x8130,PT_BINARY);
		public static uint PR_CONTACTLINKNAME = PROP(0x8131,PT_UNICODE);

		// Classification Properties
		public static uint PR_CLASSIFIED = PROP(0x8137,PT_BOOLEAN);
		/// <summary>
		/// The classification text fields are Unicode strings, and the Classified and Keep flags
		/// are Booleans.
		/// </summary>
		public static uint PR_CLASSIFICATION = PROP(0x8138,PT_UNICODE);
		public static uint PR_CLASSDESC = PROP(0x8139,PT_UNICODE);
		public static uint PR_CLASSGUID = PROP(0x813A,PT_UNICODE);
		public static uint PR_CLASSKEEP = PROP(0x813B,PT_BOOLEAN);

		// $$$ These are unsettable by the client .. 
		public static uint PR_REFERENCEEID = PROP(0x813C,PT_BINARY);
		/// <summary>
		/// A time tag, so the value is a MAPI FILETIME and not a string.
		/// </summary>
		public static uint PR_VALIDFLAGSTRINGPROOF = PROP(0x813D,PT_SYSTIME) ;

		public static uint PR_FLAGSTRINGENUM = PROP(0x813E, PT_LONG) ;

		// Conversation Action Item Properties
		public static uint PR_CONVERSATIONACTIONMOVEFOLDEREID = PROP(0x813F,PT_BINARY) ;
		/// <summary>
		/// Store and folder references are binary, and times are FILETIME values.
		/// </summary>
		public static uint PR_CONVERSATIONACTIONMOVESTOREEID = PROP(0x8140,PT_BINARY) ;
		public static uint PR_CONVERSATIONACTIONMAXDELIVERYTIME = PROP(0x8141,PT_SYSTIME) ;
		public static uint PR_CONVERSATIONPROCESSED = PROP(0x8142,PT_LONG);
		public static uint PR_CONVERSATIONACTIONLASTAPPLIEDTIME = PROP(0x8143,PT_SYSTIME) ;
		public static uint PR_CONVERSATIONACTIONVERSION = PROP(0x8144,PT_LONG);

		// Private storeage for Outlook
		public static uint PR_OUTLOOKSTORETYPE_PRIVATE = PROP(0x8200,PT_BOOLEAN);
		/// <summary>
		/// A multi-valued Unicode tag giving 0x8201101F.
		/// </summary>
		public static uint PR_PIDNAMEKEYWORDS = PROP(0x8201,PT_MV_UNICODE);
		public static uint PR_FOLDER_METATYPE = PROP(0x8202, PT_UNICODE);

		// ---- new ones specific to outlook (naming conventions consistant with the above)
		public static uint PR_SENDMTGASICAL = PROP(0x8300,PT_BOOLEAN);
		/// <summary>
		/// A single 32-bit sequence value, not a time. The time goes in PR_APPOINTMENTSEQUENCETIME.
		/// </summary>
		public static uint PR_APPOINTMENTSEQUENCE = PROP(0x8301,PT_LONG);   // sequence number
		public static uint PR_APPOINTMENTSEQUENCETIME = PROP(0x8302,PT_SYSTIME);
		public static uint PR_APPOINTMENTLASTSEQUENCE = PROP(0x8303,PT_LONG);
		public static uint PR_CHANGEHIGHLIGHT = PROP(0x8304,PT_LONG);
		public static uint PR_BUSYSTATUS = PROP(0x8305,PT_LONG);
		public static uint PR_FEXCEPTIONALBODY = PROP(0x8306,PT_BOOLEAN);
		/// <summary>
		/// A 32-bit long holding flag bits.
		/// </summary>
		public static uint PR_APPOINTMENTAUXFLAGS = PROP(0x8307,PT_LONG); // external referenceable goes here
		public static uint PR_LOCATION = PROP(0x8308,PT_UNICODE);
		public static uint PR_MEETINGWORKSPACEURL = PROP(0x8309,PT_UNICODE); // multiple attendees
		public static uint PR_FORWARDINSTANCE = PROP(0x830A,PT_BOOLEAN);
		/// <summary>
		/// A multi-valued binary tag, so the value is a list of byte arrays.
		/// </summary>
		public static uint PR_LINKEDTASKITEMS = PROP(0x830B,PT_MV_BINARY);
		/// <summary>
		/// The start and end tags here are all FILETIME values, while the duration is a long.
		/// </summary>
		public static uint PR_APPTSTARTWHOLE = PROP(0x830C,PT_SYSTIME);
		public static uint PR_APPTENDWHOLE = PROP(0x830D,PT_SYSTIME);
		public static uint PR_APPTSTARTTIME = PROP(0x830E,PT_SYSTIME);
		public static uint PR_APPTENDTIME = PROP(0x830F,PT_SYSTIME);
		public static uint PR_APPTENDDATE = PROP(0x8310,PT_SYSTIME);
		public static uint PR_APPTSTARTDATE = PROP(0x8311,PT_SYSTIME);
		public static uint PR_APPTDURATION = PROP(0x8312,PT_LONG);
		public static uint PR_APPOINTMENTCOLOR = PROP(0x8313,PT_LONG);
		public static uint PR_APPTSUBTYPE = PROP(0x8314,PT_BOOLEAN);
		/// <summary>
		/// Held as raw bytes, so any recurrence structure is left to the caller to interpret.
		/// </summary>
		public static uint PR_APPTRECUR = PROP(0x8315,PT_BINARY);
		public static uint PR_APPOINTMENTSTATEFLAGS = PROP(0x8316,PT_LONG);
		public static uint PR_RESPONSESTATUS = PROP(0x8317,PT_LONG);
		public static uint PR_APPTREPLYTIME = PROP(0x8318,PT_SYSTIME);
		public static uint PR_RECURRING = PROP(0x8319,PT_BOOLEAN);
		public static uint PR_INTENDEDBUSYSTATUS = PROP(0x831A,PT_LONG);
		public static uint PR_APPTUPDATETIME = PROP(0x831B,PT_SYSTIME);
		public static uint PR_NAMEDEXCEPTIONREPLACETIME = PROP(0x831C,PT_SYSTIME);
		public static uint PR_FINVITED = PROP(0x831D,PT_BOOLEAN);
		public static uint PR_FEXCEPTIONALATTENDEES = PROP(0x831E,PT_BOOLEAN);
		public static uint PR_OWNERNAME = PROP(0x831F,PT_UNICODE);
		public static uint PR_FOTHERSAPPT = PROP(0x8320,PT_BOOLEAN);
		public static uint PR_APPTREPLYNAME = PROP(0x8321,PT_UNICODE);
		/// <summary>
		/// The recurrence type is a long, and the pattern is Unicode text.
		/// </summary>
		public static uint PR_RECURRENCETYPE = PROP(0x8322,PT_LONG);
		public static uint PR_RECURRENCEPATTERN = PROP(0x8323,PT_UNICODE);
		/// <summary>
		/// Held as raw bytes, while PR_TIMEZONEDESC holds the readable text.
		/// </summary>
		public static uint PR_TIMEZONESTRUCT = PROP(0x8324,PT_BINARY);
		public static uint PR_TIMEZONEDESC = PROP(0x8325,PT_UNICODE);
		public static uint PR_CLIPSTART = PROP(0x8326,PT_SYSTIME);
		public static uint PR_CLIPEND = PROP(0x8327,PT_SYSTIME);
		public static uint PR_ORIGSTOREEID = PROP(0x8328,PT_BINARY);
		public static uint PR_ALLATTENDEES = PROP(0x8329,PT_UNICODE); // multiple attendees
		public static uint PR_AUTOFILLLOCATION = PROP(0x832A,PT_BOOLEAN);
		public static uint PR_TOATTENDEES = PROP(0x832B,PT_UNICODE); // multiple attendees
		public static uint PR_CCATTENDEES = PROP(0x832C,PT_UNICODE); // multiple attendees
		public static uint PR_CONFCHECK = PROP(0x832D,PT_BOOLEAN);
		public static uint PR_CONFTYPE = PROP(0x832E,PT_LONG);
		public static uint PR_DIRECTORY = PROP(0x832F,PT_UNICODE);
		public static uint PR_ORGALIAS = PROP(0x8330,PT_UNICODE);
		public static uint PR_AUTOSTARTCHECK = PROP(0x8331,PT_BOOLEAN);
		public static uint PR_AUTOSTARTWHEN = PROP(0x8332,PT_LONG);
		public static uint PR_ALLOWEXTERNCHECK = PROP(0x8333,PT_BOOLEAN);
		public static uint PR_COLLABORATEDOC = PROP(0x8334,PT_UNICODE);
		public static uint PR_NETSHOWURL = PROP(0x8335,PT_UNICODE);
		public static uint PR_ONLINEPASSWORD = PROP(0x8336,PT_UNICODE);
		/// <summary>
		/// The proposed start and end are FILETIME values, and the proposed duration is a long.
		/// </summary>
		public static uint PR_APPTPROPOSEDSTARTWHOLE = PROP(0x8337,PT_SYSTIME);
		public static uint PR_APPTPROPOSEDENDWHOLE = PROP(0x8338,PT_SYSTIME);
		public static uint PR_APPTPROPOSEDDURATION = PROP(0x8339,PT_LONG);
		public static uint PR_APPTCOUNTERPROPOSAL = PROP(0x833A,PT_BOOLEAN);
		public static uint PR_APPTPROPOSALNUM = PROP(0x833B,PT_LONG);
		public static uint PR_APPOINTMENTNOTALLOWPROPOSE = PROP(0x833C,PT_BOOLEAN);
		/// <summary>
		/// The time zone definitions and unsendable recipients are held as raw bytes.
		/// </summary>
		public static uint PR_APPOINTMENTUNSENDABLERECIPIENTS = PROP(0x833D,PT_BINARY);
		public static uint PR_APPOINTMENTTIMEZONEDEFINITIONSTARTDISPLAY = PROP(0x833E,PT_BINARY);
		public static uint PR_APPOINTMENTTIMEZONEDEFINITIONENDDISPLAY = PROP(0x833F,PT_BINARY);
		public static uint PR_APPOINTMENTTIMEZONEDEFINITIONRECUR = PROP(0x8340,PT_BINARY);
		public static uint PR_FORWARDNOTIFICATIONRECIPIENTS = PROP(0x8341,PT_BINARY);

		// used for iCalendar support...these values are an encapsulated string of all the icalendar vcalendar information
		// it is sent in as either a PT_STRING8 or a PT_BINARY
		public static uint PR_INBOUNDICALSTREAM = PROP(0x8342, PT_BINARY);
		public static uint PR_ISSINGLEBODYICAL = PROP(0x8343, PT_BOOLEAN);

		// appointment properties
		public static uint PR_ATTENDEECRITICALCHANGE = PROP(0x8400,PT_SYSTIME);
		/// <summary>
		/// A Unicode string tag under id 0x8401.
		/// </summary>
		public static uint PR_WHERE = PROP(0x8401,PT_UNICODE);								// generic appt location
		public static uint PR_GLOBALOBJECTID = PROP(0x8402,PT_BINARY);
		public static uint PR_ISSILENT = PROP(0x8403,PT_BOOLEAN);
		public static uint PR_ISRECURRING = PROP(0x8404,PT_BOOLEAN);
		public static uint PR_REQUIREDATTENDEES = PROP(0x8405,PT_UNICODE);
		public static uint PR_OPTIONALATTENDEES = PROP(0x8406,PT_UNICODE);
		public static uint PR_RESOURCEATTENDEES = PROP(0x8407,PT_UNICODE);
		public static uint PR_DELEGATEMAIL = PROP(0x8408,PT_BOOLEAN);
		public static uint PR_ISEXCEPTION = PROP(0x8409,PT_BOOLEAN);
		public static uint PR_SINGLEINVITE = PROP(0x840A,PT_BOOLEAN);
		public static uint PR_TIMEZONE = PROP(0x840B,PT_LONG);
		/// <summary>
		/// The recurrence date and time fields are longs, not FILETIME values.
		/// </summary>
		public static uint PR_STARTRECURRENCEDATE = PROP(0x840C,PT_LONG);
		public static uint PR_STARTRECURRENCETIME = PROP(0x840D,PT_LONG);
		public static uint PR_ENDRECURRENCEDATE = PROP(0x840E,PT_LONG);
		public static uint PR_ENDRECURRENCETIME = PROP(0x840F,PT_LONG);
		/// <summary>
		/// The interval tags use PT_SHORT, so their values are 16-bit. The neighbouring recurrence
		/// date and time tags use PT_LONG.
		/// </summary>
		public static uint PR_DAYINTERVAL = PROP(0x8410,PT_SHORT);
		public static uint PR_WEEKINTERVAL = PROP(0x8411,PT_SHORT);
		public static uint PR_MONTHINTERVAL = PROP(0x8412,PT_SHORT);
		public static uint PR_YEARINTERVAL = PROP(0x8413,PT_SHORT);
		public static uint PR_MONTHOFYEARMASK = PROP(0x8414,PT_LONG);
		/// <summary>
		/// A 16-bit short, unlike PR_RECURRENCETYPE, which is a long.
		/// </summary>
		public static uint PR_OLDRECURRENCETYPE = PROP(0x8415,PT_SHORT);
		public static uint PR_OWNERCRITICALCHANGE = PROP(0x8416,PT_SYSTIME);
		public static uint PR_CALENDARTYPE = PROP(0x8417,PT_LONG);

		// new appointment fields
		public static uint PR_ALLATTENDEESLIST = PROP(0x8418,PT_UNICODE);
		/// <summary>
		/// A binary tag next to PR_GLOBALOBJECTID; both hold byte arrays.
		/// </summary>
		public static uint PR_CLEANGLOBALOBJECTID = PROP(0x8419,PT_BINARY);
		public static uint PR_APPOINTMENTMESSAGECLASS = PROP(0x841A,PT_UNICODE);
		public static uint PR_MEETINGTYPE = PROP(0x841B,PT_LONG);
		public static uint PR_OLDLOCATION = PROP(0x841C,PT_UNICODE);
		public static uint PR_OLDSTARTWHOLE = PROP(0x841D,PT_SYSTIME);
		public static uint PR_OLDENDWHOLE = PROP(0x841E,PT_SYSTIME);

		// entryids which refer to contact persons used in distlist
        public static uint PR_FILEUNDER = PROP(0x8500,PT_UNICODE);
        /// <summary>
        /// A 32-bit long paired with the PR_FILEUNDER string.
        /// </summary>
        public static uint PR_FILEUNDERID = PROP(0x8501,PT_LONG);
        /// <summary>
        /// A multi-valued long tag holding a list of integers.
        /// </summary>
        public static uint PR_CONTACTITEMDATA = PROP(0x8502,PT_MV_LONG);
        public static uint PR_REFERREDBY = PROP(0x8503,PT_UNICODE);
        public static uint PR_DEPARTMENT = PROP(0x8504,PT_UNICODE);
        public static uint PR_HASPICTURE = PROP(0x8505,PT_BOOLEAN);

		// these three props could be considered as single prop which require rich client application to maintain
        public static uint PR_HOMEADDRESS = PROP(0x8506,PT_UNICODE);
        /// <summary>
        /// The address fields are Unicode strings.
        /// </summary>
        public static uint PR_WORKADDRESS = PROP(0x8507,PT_UNICODE);
        public static uint PR_OTHERADDRESS = PROP(0x8508,PT_UNICODE);

        public static uint PR_POSTALADDRESSID = PROP(0x8509,PT_LONG);
        public static uint PR_CONTACTCHARSET = PROP(0x850A,PT_LONG);
        public static uint PR_AUTOLOG = PROP(0x850B,PT_BOOLEAN);
        /// <summary>
        /// A multi-valued long tag.
        /// </summary>
        public static uint PR_FILEUNDERLIST = PROP(0x850C,PT_MV_LONG);

        // entryid list of email addresses which refer to address book entry
        public static uint PR_EMAILLIST = PROP(0x850D,PT_MV_LONG);

        // index list of email addresses which refer to magic strings of email
        // addresses in the contact
        public static uint PR_ABPEMAILLIST = PROP(0x850E,PT_MV_LONG);
        /// <summary>
        /// A long that sits next to the multi-valued PR_ABPEMAILLIST.
        /// </summary>
        public static uint PR_ABPARRAYTYPE = PROP(0x850F,PT_LONG);
        public static uint PR_ADDRESS_HTML = PROP(0x8510,PT_UNICODE);
        public static uint PR_YOMIFIRSTNAME = PROP(0x8511,PT_UNICODE);
        public static uint PR_YOMILASTNAME = PROP(0x8512,PT_UNICODE);
        public static uint PR_YOMICOMPANYNAME = PROP(0x8513,PT_UNICODE);
        public static uint PR_BCDISPLAYDEFINITION = PROP(0x8514,PT_BINARY);
        public static uint PR_BCCARDPICTURE = PROP(0x8515,PT_BINARY);
        public static uint PR_WORKADDRESSSTREET = PROP(0x8516,PT_UNICODE);
        public static uint PR_WORKADDRESSCITY = PROP(0x8517,PT_UNICODE);
        public static uint PR_WORKADDRESSSTATE = PROP(0x8518,PT_UNICODE);
        public static uint PR_WORKADDRESSPOSTALCODE = PROP(0x8519,PT_UNICODE);
        public static uint PR_WORKADDRESSCOUNTRY = PROP(0x851A,PT_UNICODE);
        public static uint PR_WORKADDRESSPOSTOFFICEBOX = PROP(0x851B,PT_UNICODE);
        public static uint PR_DLCHECKSUM = PROP(0x851C,PT_LONG);
        public static uint PR_BIRTHDAYEVENTEID = PROP(0x851D,PT_BINARY);
        public static uint PR_ANIVERSARYEVENTEID = PROP(0x851E,PT_BINARY);
        /// <summary>
        /// The four user fields use consecutive ids from 0x851F to 0x8522.
        /// </summary>
        public static uint PR_CONTACTUSERFIELD1 = PROP(0x851F,PT_UNICODE);
        public static uint PR_CONTACTUSERFIELD2 = PROP(0x8520,PT_UNICODE);
        public static uint PR_CONTACTUSERFIELD3 = PROP(0x8521,PT_UNICODE);
        public static uint PR_CONTACTUSERFIELD4 = PROP(0x8522,PT_UNICODE);
        public static uint PR_DLNAME = PROP(0x8523,PT_UNICODE);
        /// <summary>
        /// The member lists are multi-valued binary, so each member is its own byte array.
        /// </summary>
        public static uint PR_DLONEOFFMEMBERS = PROP(0x8524,PT_MV_BINARY);
        public static uint PR_DLMEMBERS = PROP(0x8525,PT_MV_BINARY);
        public static uint PR_IMADDRESS = PROP(0x8526,PT_UNICODE);
        /// <summary>
        /// Typed PT_BINARY here, so the value is a byte array.
        /// </summary>
        public static uint PR_DLSTREAM = PROP(0x8527,PT_BINARY);
        public static uint PR_EMAIL1DISPLAYNAME = PROP(0x8528,PT_UNICODE);
        public static uint PR_EMAIL1ADDRTYPE = PROP(0x8529,PT_UNICODE);
        /// <summary>
        /// Each email slot has display name, address type, address and original entry id tags in a
        /// repeating run of ids.
        /// </summary>
        public static uint PR_EMAIL1EMAILADDRESS = PROP(0x852A,PT_UNICODE);
        public static uint PR_EMAIL1ORIGINALDISPLAYNAME = PROP(0x852B,PT_UNICODE);
        public static uint PR_EMAIL1ORIGINALENTRYID = PROP(0x852C,PT_BINARY);
        public static uint PR_EMAIL1RICHTEXTFORMAT = PROP(0x852D,PT_BOOLEAN);
        public static uint PR_EMAIL1EMAILTYPE = PROP(0x852E,PT_UNICODE);
        public static uint PR_EMAIL2DISPLAYNAME = PROP(0x852F,PT_UNICODE);
        /// <summary>
        /// Slots 2 and 3 have an entry id tag that slot 1 does not have in this table.
        /// </summary>
        public static uint PR_EMAIL2ENTRYID = PROP(0x8530,PT_BINARY);
        public static uint PR_EMAIL2ADDRTYPE = PROP(0x8531,PT_UNICODE);
        public static uint PR_EMAIL2EMAILADDRESS = PROP(0x8532,PT_UNICODE);
        public static uint PR_EMAIL2ORIGINALDISPLAYNAME = PROP(0x8533,PT_UNICODE);
        public static uint PR_EMAIL2ORIGINALENTRYID = PROP(0x8534,PT_BINARY);
        public static uint PR_EMAIL2RICHTEXTFORMAT = PROP(0x8535,PT_BOOLEAN);
        public static uint PR_EMAIL3DISPLAYNAME = PROP(0x8536,PT_UNICODE);
        public static uint PR_EMAIL3ENTRYID = PROP(0x8537,PT_BINARY);
        public static uint PR_EMAIL3ADDRTYPE = PROP(0x8538,PT_UNICODE);
        public static uint PR_EMAIL3EMAILADDRESS = PROP(0x8539,PT_UNICODE);
        public static uint PR_EMAIL3ORIGINALDISPLAYNAME = PROP(0x853A,PT_UNICODE);
        public static uint PR_EMAIL3ORIGINALENTRYID = PROP(0x853B,PT_BINARY);
        public static uint PR_EMAIL3RICHTEXTFORMAT = PROP(0x853C,PT_BOOLEAN);
        /// <summary>
        /// Each fax slot uses four consecutive ids for address type, address, original display name
        /// and original entry id.
        /// </summary>
        public static uint PR_FAX1ADDRTYPE = PROP(0x853D,PT_UNICODE);
        public static uint PR_FAX1EMAILADDRESS = PROP(0x853E,PT_UNICODE);
        public static uint PR_FAX1ORIGINALDISPLAYNAME = PROP(0x853F,PT_UNICODE);
        public static uint PR_FAX1ORIGINALENTRYID = PROP(0x8540,PT_BINARY);
        public static uint PR_FAX2ADDRTYPE = PROP(0x8541,PT_UNICODE);
        public static uint PR_FAX2EMAILADDRESS = PROP(0x8542,PT_UNICODE);
        public static uint PR_FAX2ORIGINALDISPLAYNAME = PROP(0x8543,PT_UNICODE);
        public static uint PR_FAX2ORIGINALENTRYID = PROP(0x8544,PT_BINARY);
        public static uint PR_FAX3ADDRTYPE = PROP(0x8545,PT_UNICODE);
        public static uint PR_FAX3EMAILADDRESS = PROP(0x8546,PT_UNICODE);
        public static uint PR_FAX3ORIGINALDISPLAYNAME = PROP(0x8547,PT_UNICODE);
        public static uint PR_FAX3ORIGINALENTRYID = PROP(0x8548,PT_BINARY);
        public static uint PR_FREEBUSYLOCATION = PROP(0x8549,PT_UNICODE);

		// props for internal storage for the GeoCode Lookup feature
		// these should come out when there is a cache for the geocode results
		public static uint PR_HOMEADDRESSCOUNTRYCODE = PROP(0x854A,PT_UNICODE);
		/// <summary>
		/// All three country code tags are Unicode strings under ids 0x854A to 0x854C.
		/// </summary>
		public static uint PR_WORKADDRESSCOUNTRYCODE = PROP(0x854B,PT_UNICODE);
		public static uint PR_OTHERADDRESSCOUNTRYCODE = PROP(0x854C,PT_UNICODE);

		public static uint PR_ADDRESSCOUNTRYCODE = PROP(0x854D,PT_UNICODE);
		/// <summary>
		/// A time tag holding a FILETIME.
		/// </summary>
		public static uint PR_BIRTHDAYLOCAL = PROP(0x854E,PT_SYSTIME);
		public static uint PR_APPTANIVERSARYLOCAL = PROP(0x854F,PT_SYSTIME);

		// NOTE does not work as mapping signature turns this one off
		public static uint PR_MATTERID = PROP(0x8600,PT_UNICODE);
		/// <summary>
		/// Matter, client and event fields are Unicode strings under ids 0x8600 to 0x8603.
		/// </summary>
		public static uint PR_CLIENTNAME = PROP(0x8601,PT_UNICODE);
		public static uint PR_MATTERNAME = PROP(0x8602,PT_UNICODE);

		public static uint PR_EVENTTYPE = PROP(0x8603,PT_UNICODE);

		// this is set by the sever and is the same as PR_TRLASTMODTIME and PR_WEBLASTMODIFIED
		// however this one can not be overwritten or modified by the client
		public static uint PR_LASTMODIFIED = PROP(0x8604,PT_SYSTIME);
		/// <summary>
		/// A time tag next to PR_LASTMODIFIED.
		/// </summary>
		public static uint PR_WEBLASTMODIFIED = PROP(0x8605,PT_SYSTIME);

		/// <summary>
		/// A Unicode string tag under id 0x8606, separate from PR_SENDER_EMAIL_ADDRESS_W at 0x0C1F.
		/// </summary>
		public static uint PR_ORGANIZEREMAIL = PROP(0x8606,PT_UNICODE); // PR_SENDER_EMAIL_ADDRESS

		// unused
		public static uint PR_TEMPORARYENTRYID = PROP(0x8607,PT_BINARY);

		/// <summary>
		/// A Unicode string tag under id 0x8608.
		/// </summary>
		public static uint PR_PRODUCTFAMILY = PROP(0x8608,PT_UNICODE);

		// this is corporate info, it does show up in the contacts view
		public static uint PR_FOLDERCLIENTNAME = PROP(0x8609,PT_UNICODE);
		/// <summary>
		/// Ids jump from 0x8609 to 0x8610 here, so 0x860A to 0x860F are not used in this table.
		/// </summary>
		public static uint PR_FOLDERCLIENTID = PROP(0x8610,PT_UNICODE); //not used on the client

		// Trusted Props
		public static uint PR_TRITEMDELETED = PROP(0x8611,PT_BOOLEAN);
		/// <summary>
		/// The calendar id and event id are Unicode strings.
		/// </summary>
		public static uint PR_TRCALENDARID = PROP(0x8612,PT_UNICODE);	//non-unique calendar id
		public static uint PR_TREVENTID = PROP(0x8613,PT_UNICODE);		//non-unique event id
		/// <summary>
		/// A Boolean tag under id 0x8614, giving 0x8614000B.
		/// </summary>
		public static uint PR_TRPARENTDELETED = PROP(0x8614,PT_BOOLEAN);
		/// <summary>
		/// The web categories are a Unicode string under 0x8617, an id of their own: a property id
		/// holds one type, so they cannot share 0x8614 with the Boolean above.
		/// </summary>
		public static uint PR_TRCATEGORIES = PROP(0x8617,PT_UNICODE);
		/// <summary>
		/// The contact and contact group ids are Unicode strings under 0x8615 and 0x8616.
		/// </summary>
		public static uint PR_TRCONTACTID = PROP(0x8615,PT_UNICODE);
		public static uint PR_TRCONTACTGROUPID = PROP(0x8616,PT_UNICODE);
	}
}
