/*
 * Maps named properties, each a name (a number or a string) plus a property-set GUID, to 32-bit
 * property identifiers and back, using an in-memory table that is preloaded with known sets and
 * can grow at run time. GetIdsForNames resolves rows of name/GUID pairs and can mint new
 * identifiers through NextIds, appending them to the table so later lookups see them.
 * GetNamesForIds goes the other way, optionally filtered by GUID, and the Find overloads return
 * single entries. Every lookup is a linear scan of the list where the first match wins. The
 * identifier counter is static, so all instances draw from one sequence while each keeps its own
 * table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace MellaLor.ExtendedMapi.Helpers
{
    /// <summary>
    /// Exposed to COM, so names arrive as object and GUIDs as raw byte arrays; that is why the
    /// methods compare names through ToString() and rebuild GUIDs with new Guid(byte[]).
    /// </summary>
    [ComVisible(true)]
    public class PersistentNamedPropertyManager : INamedPropertyManager
	{
		// record the next available property ID.
		// if new properties will be created, make sure they don't overlap.
		static uint NextPropID = 0x9100;

		/// <summary>
		/// Preloaded table in which each entry pairs a name, either a number or a string, with a
		/// property-set GUID and a fixed identifier constant. GetIdsForNames appends new entries at
		/// the end. Every search uses FirstOrDefault, so list order decides which entry wins when
		/// two match, and the full-list results of GetIdsForNames and GetNamesForIds come back in
		/// this order.
		/// </summary>
		private readonly List<NamedProperty> Properties = new List<NamedProperty> {
	        new NamedProperty("CrawlSourceSupportMask", StringSetIDs.PSETID_Common, PropertyIDs.PR_CRAWLSUPPORTMASK),
	        new NamedProperty(4096, StringSetIDs.PSETID_Common, PropertyIDs.PR_DAYOFMONTH),
	        new NamedProperty(4097, StringSetIDs.PSETID_Common, PropertyIDs.PR_ICALENDARDAYOFWEEKMASK),
	        new NamedProperty(4101, StringSetIDs.PSETID_Common, PropertyIDs.PR_OCCURRENCES),
	        new NamedProperty(4102, StringSetIDs.PSETID_Common, PropertyIDs.PR_MONTHOFYEAR),
	        new NamedProperty(4107, StringSetIDs.PSETID_Common, PropertyIDs.PR_NOENDDATEFLAG),
	        new NamedProperty(4109, StringSetIDs.PSETID_Common, PropertyIDs.PR_RECURRENCEDURATION),
	        new NamedProperty(34049, StringSetIDs.PSETID_Common, PropertyIDs.PR_REMINDERDELTA),
	        new NamedProperty(34050, StringSetIDs.PSETID_Common, PropertyIDs.PR_REMINDERTIME),
	        new NamedProperty(34051, StringSetIDs.PSETID_Common, PropertyIDs.PR_REMINDERSET),
	        new NamedProperty(34052, StringSetIDs.PSETID_Common, PropertyIDs.PR_REMINDERTIMETIME),
	        new NamedProperty(34053, StringSetIDs.PSETID_Common, PropertyIDs.PR_REMINDERTIMEDATE),
	        new NamedProperty(34054, StringSetIDs.PSETID_Common, PropertyIDs.PR_PRIVATE),
	        new NamedProperty(34062, StringSetIDs.PSETID_Common, PropertyIDs.PR_AGINGDONTAGEME),
	        new NamedProperty(34064, StringSetIDs.PSETID_Common, PropertyIDs.PR_SIDEEFFECTS),
	        new NamedProperty(34065, StringSetIDs.PSETID_Common, PropertyIDs.PR_REMOTESTATUS),
	        new NamedProperty(34068, StringSetIDs.PSETID_Common, PropertyIDs.PR_SMARTNOATTACH),
	        new NamedProperty(34070, StringSetIDs.PSETID_Common, PropertyIDs.PR_COMMONSTART),
	        new NamedProperty(34071, StringSetIDs.PSETID_Common, PropertyIDs.PR_COMMONEND),
	        new NamedProperty(34072, StringSetIDs.PSETID_Common, PropertyIDs.PR_TASKMODE),
	        new NamedProperty(34074, StringSetIDs.PSETID_Common, PropertyIDs.PR_SNIFFSTATE),
	        new NamedProperty(34076, StringSetIDs.PSETID_Common, PropertyIDs.PR_REMINDEROVERRIDE),
	        new NamedProperty(34077, StringSetIDs.PSETID_Common, PropertyIDs.PR_REMINDERTYPE),
	        new NamedProperty(34078, StringSetIDs.PSETID_Common, PropertyIDs.PR_REMINDERPLAYSOUND),
	        new NamedProperty(34079, StringSetIDs.PSETID_Common, PropertyIDs.PR_REMINDERFILEPARAM),
	        new NamedProperty(34080, StringSetIDs.PSETID_Common, PropertyIDs.PR_VERBSTREAM),
	        new NamedProperty(34084, StringSetIDs.PSETID_Common, PropertyIDs.PR_VERBRESPONSE),
	        new NamedProperty(34101, StringSetIDs.PSETID_Common, PropertyIDs.PR_BILLINGINFORMATION),
	        new NamedProperty(34102, StringSetIDs.PSETID_Common, PropertyIDs.PR_NONSENDABLETO),
	        new NamedProperty(34103, StringSetIDs.PSETID_Common, PropertyIDs.PR_NONSENDABLECC),
	        new NamedProperty(34104, StringSetIDs.PSETID_Common, PropertyIDs.PR_NONSENDABLEBCC),
	        new NamedProperty(34105, StringSetIDs.PSETID_Common, PropertyIDs.PR_COMPANIES),
	        new NamedProperty(34106, StringSetIDs.PSETID_Common, PropertyIDs.PR_CONTACTS),
	        new NamedProperty(34115, StringSetIDs.PSETID_Common, PropertyIDs.PR_NONSENDTOTRACKSTATUS),
	        new NamedProperty(34116, StringSetIDs.PSETID_Common, PropertyIDs.PR_NONSENDCCTRACKSTATUS),
	        new NamedProperty(34117, StringSetIDs.PSETID_Common, PropertyIDs.PR_NONSENDBCCTRACKSTATUS),
	        new NamedProperty(34130, StringSetIDs.PSETID_Common, PropertyIDs.PR_CURRENTVERSION),
	        new NamedProperty(34132, StringSetIDs.PSETID_Common, PropertyIDs.PR_CURRENTVERSIONNAME),
	        new NamedProperty(34144, StringSetIDs.PSETID_Common, PropertyIDs.PR_REMINDERSIGNALTIME),
	        new NamedProperty(34178, StringSetIDs.PSETID_Common, PropertyIDs.PR_USETNEF),
	        new NamedProperty(34180, StringSetIDs.PSETID_Common, PropertyIDs.PR_CONTACTLINKSEARCHKEY),
	        new NamedProperty(34181, StringSetIDs.PSETID_Common, PropertyIDs.PR_CONTACTLINKENTRY),
	        new NamedProperty(34182, StringSetIDs.PSETID_Common, PropertyIDs.PR_CONTACTLINKNAME),
	        new NamedProperty(34229, StringSetIDs.PSETID_Common, PropertyIDs.PR_CLASSIFIED),
	        new NamedProperty(34230, StringSetIDs.PSETID_Common, PropertyIDs.PR_CLASSIFICATION),
	        new NamedProperty(34231, StringSetIDs.PSETID_Common, PropertyIDs.PR_CLASSDESC),
	        new NamedProperty(34232, StringSetIDs.PSETID_Common, PropertyIDs.PR_CLASSGUID),
	        new NamedProperty(34234, StringSetIDs.PSETID_Common, PropertyIDs.PR_CLASSKEEP),
	        new NamedProperty(34237, StringSetIDs.PSETID_Common, PropertyIDs.PR_REFERENCEEID),
	        new NamedProperty(34239, StringSetIDs.PSETID_Common, PropertyIDs.PR_VALIDFLAGSTRINGPROOF),
	        new NamedProperty(34240, StringSetIDs.PSETID_Common, PropertyIDs.PR_FLAGSTRINGENUM),
	        new NamedProperty(34246, StringSetIDs.PSETID_Common, PropertyIDs.PR_CONVERSATIONACTIONMOVEFOLDEREID),
	        new NamedProperty(34247, StringSetIDs.PSETID_Common, PropertyIDs.PR_CONVERSATIONACTIONMOVESTOREEID),
	        new NamedProperty(34248, StringSetIDs.PSETID_Common, PropertyIDs.PR_CONVERSATIONACTIONMAXDELIVERYTIME),
	        new NamedProperty(34249, StringSetIDs.PSETID_Common, PropertyIDs.PR_CONVERSATIONPROCESSED),
	        new NamedProperty(34250, StringSetIDs.PSETID_Common, PropertyIDs.PR_CONVERSATIONACTIONLASTAPPLIEDTIME),
	        new NamedProperty(34251, StringSetIDs.PSETID_Common, PropertyIDs.PR_CONVERSATIONACTIONVERSION),


	        new NamedProperty("urn:schemas-microsoft-com:office:outlook#storetypeprivate", StringSetIDs.PS_PUBLIC_STRINGS, PropertyIDs.PR_OUTLOOKSTORETYPE_PRIVATE),
	        new NamedProperty("Keywords", StringSetIDs.PS_PUBLIC_STRINGS, PropertyIDs.PR_PIDNAMEKEYWORDS),
	        new NamedProperty("FolderType", StringSetIDs.PS_PUBLIC_STRINGS, PropertyIDs.PR_FOLDER_METATYPE),


	        new NamedProperty(33280, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_SENDMTGASICAL),
	        new NamedProperty(33281, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_APPOINTMENTSEQUENCE),
	        new NamedProperty(33282, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_APPOINTMENTSEQUENCETIME),
	        new NamedProperty(33283, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_APPOINTMENTLASTSEQUENCE),
	        new NamedProperty(33284, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_CHANGEHIGHLIGHT),
	        new NamedProperty(33285, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_BUSYSTATUS),
	        new NamedProperty(33286, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_FEXCEPTIONALBODY),
	        new NamedProperty(33287, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_APPOINTMENTAUXFLAGS),
	        new NamedProperty(33288, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_LOCATION),
	        new NamedProperty(33289, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_MEETINGWORKSPACEURL),
	        new NamedProperty(33290, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_FORWARDINSTANCE),
	        new NamedProperty(33292, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_LINKEDTASKITEMS),
	        new NamedProperty(33293, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_APPTSTARTWHOLE),
	        new NamedProperty(33294, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_APPTENDWHOLE),
	        new NamedProperty(33295, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_APPTSTARTTIME),
	        new NamedProperty(33296, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_APPTENDTIME),
	        new NamedProperty(33297, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_APPTENDDATE),
	        new NamedProperty(33298, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_APPTSTARTDATE),
	        new NamedProperty(33299, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_APPTDURATION),
	        new NamedProperty(33300, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_APPOINTMENTCOLOR),
	        new NamedProperty(33301, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_APPTSUBTYPE),
	        new NamedProperty(33302, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_APPTRECUR),
	        new NamedProperty(33303, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_APPOINTMENTSTATEFLAGS),
	        new NamedProperty(33304, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_RESPONSESTATUS),
	        new NamedProperty(33312, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_APPTREPLYTIME),
	        new NamedProperty(33315, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_RECURRING),
	        new NamedProperty(33316, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_INTENDEDBUSYSTATUS),
	        new NamedProperty(33318, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_APPTUPDATETIME),
	        new NamedProperty(33320, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_NAMEDEXCEPTIONREPLACETIME),
	        new NamedProperty(33321, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_FINVITED),
	        new NamedProperty(33323, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_FEXCEPTIONALATTENDEES),
	        new NamedProperty(33326, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_OWNERNAME),
	        new NamedProperty(33327, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_FOTHERSAPPT),
	        new NamedProperty(33328, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_APPTREPLYNAME),
	        new NamedProperty(33329, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_RECURRENCETYPE),
	        new NamedProperty(33330, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_RECURRENCEPATTERN),
	        new NamedProperty(33331, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_TIMEZONESTRUCT),
	        new NamedProperty(33332, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_TIMEZONEDESC),
	        new NamedProperty(33333, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_CLIPSTART),
	        new NamedProperty(33334, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_CLIPEND),
	        new NamedProperty(33335, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_ORIGSTOREEID),
	        new NamedProperty(33336, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_ALLATTENDEES),
	        new NamedProperty(33338, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_AUTOFILLLOCATION),
	        new NamedProperty(33339, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_TOATTENDEES),
	        new NamedProperty(33340, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_CCATTENDEES),
	        new NamedProperty(33344, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_CONFCHECK),
	        new NamedProperty(33345, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_CONFTYPE),
	        new NamedProperty(33346, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_DIRECTORY),
	        new NamedProperty(33347, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_ORGALIAS),
	        new NamedProperty(33348, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_AUTOSTARTCHECK),
	        new NamedProperty(33349, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_AUTOSTARTWHEN),
	        new NamedProperty(33350, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_ALLOWEXTERNCHECK),
	        new NamedProperty(33351, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_COLLABORATEDOC),
	        new NamedProperty(33352, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_NETSHOWURL),
	        new NamedProperty(33353, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_ONLINEPASSWORD),
	        new NamedProperty(33360, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_APPTPROPOSEDSTARTWHOLE),
	        new NamedProperty(33361, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_APPTPROPOSEDENDWHOLE),
	        new NamedProperty(33366, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_APPTPROPOSEDDURATION),
	        new NamedProperty(33367, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_APPTCOUNTERPROPOSAL),
	        new NamedProperty(33369, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_APPTPROPOSALNUM),
	        new NamedProperty(33370, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_APPOINTMENTNOTALLOWPROPOSE),
	        new NamedProperty(33373, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_APPOINTMENTUNSENDABLERECIPIENTS),
	        new NamedProperty(33374, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_APPOINTMENTTIMEZONEDEFINITIONSTARTDISPLAY),
	        new NamedProperty(33375, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_APPOINTMENTTIMEZONEDEFINITIONENDDISPLAY),
	        new NamedProperty(33376, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_APPOINTMENTTIMEZONEDEFINITIONRECUR),
	        new NamedProperty(33377, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_FORWARDNOTIFICATIONRECIPIENTS),
	        new NamedProperty(33402, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_INBOUNDICALSTREAM),
	        new NamedProperty(33403, StringSetIDs.PSETID_Appointment, PropertyIDs.PR_ISSINGLEBODYICAL),


			new NamedProperty(1, StringSetIDs.PSETID_Meeting, PropertyIDs.PR_ATTENDEECRITICALCHANGE),
	        new NamedProperty(2, StringSetIDs.PSETID_Meeting, PropertyIDs.PR_WHERE),
	        new NamedProperty(3, StringSetIDs.PSETID_Meeting, PropertyIDs.PR_GLOBALOBJECTID),
	        new NamedProperty(4, StringSetIDs.PSETID_Meeting, PropertyIDs.PR_ISSILENT),
	        new NamedProperty(5, StringSetIDs.PSETID_Meeting, PropertyIDs.PR_ISRECURRING),
	        new NamedProperty(6, StringSetIDs.PSETID_Meeting, PropertyIDs.PR_REQUIREDATTENDEES),
	        new NamedProperty(7, StringSetIDs.PSETID_Meeting, PropertyIDs.PR_OPTIONALATTENDEES),
	        new NamedProperty(8, StringSetIDs.PSETID_Meeting, PropertyIDs.PR_RESOURCEATTENDEES),
	        new NamedProperty(9, StringSetIDs.PSETID_Meeting, PropertyIDs.PR_DELEGATEMAIL),
	        new NamedProperty(10, StringSetIDs.PSETID_Meeting, PropertyIDs.PR_ISEXCEPTION),
	        new NamedProperty(11, StringSetIDs.PSETID_Meeting, PropertyIDs.PR_SINGLEINVITE),
	        new NamedProperty(12, StringSetIDs.PSETID_Meeting, PropertyIDs.PR_TIMEZONE),
	        new NamedProperty(13, StringSetIDs.PSETID_Meeting, PropertyIDs.PR_STARTRECURRENCEDATE),
	        new NamedProperty(14, StringSetIDs.PSETID_Meeting, PropertyIDs.PR_STARTRECURRENCETIME),
	        new NamedProperty(15, StringSetIDs.PSETID_Meeting, PropertyIDs.PR_ENDRECURRENCEDATE),
	        new NamedProperty(16, StringSetIDs.PSETID_Meeting, PropertyIDs.PR_ENDRECURRENCETIME),
	        new NamedProperty(17, StringSetIDs.PSETID_Meeting, PropertyIDs.PR_DAYINTERVAL),
	        new NamedProperty(18, StringSetIDs.PSETID_Meeting, PropertyIDs.PR_WEEKINTERVAL),
	        new NamedProperty(19, StringSetIDs.PSETID_Meeting, PropertyIDs.PR_MONTHINTERVAL),
	        new NamedProperty(20, StringSetIDs.PSETID_Meeting, PropertyIDs.PR_YEARINTERVAL),
	        new NamedProperty(23, StringSetIDs.PSETID_Meeting, PropertyIDs.PR_MONTHOFYEARMASK),
	        new NamedProperty(24, StringSetIDs.PSETID_Meeting, PropertyIDs.PR_OLDRECURRENCETYPE),
	        new NamedProperty(26, StringSetIDs.PSETID_Meeting, PropertyIDs.PR_OWNERCRITICALCHANGE),
	        new NamedProperty(28, StringSetIDs.PSETID_Meeting, PropertyIDs.PR_CALENDARTYPE),
	        new NamedProperty(29, StringSetIDs.PSETID_Meeting, PropertyIDs.PR_ALLATTENDEESLIST),
	        new NamedProperty(35, StringSetIDs.PSETID_Meeting, PropertyIDs.PR_CLEANGLOBALOBJECTID),
	        new NamedProperty(36, StringSetIDs.PSETID_Meeting, PropertyIDs.PR_APPOINTMENTMESSAGECLASS),
	        new NamedProperty(38, StringSetIDs.PSETID_Meeting, PropertyIDs.PR_MEETINGTYPE),
	        new NamedProperty(40, StringSetIDs.PSETID_Meeting, PropertyIDs.PR_OLDLOCATION),
	        new NamedProperty(41, StringSetIDs.PSETID_Meeting, PropertyIDs.PR_OLDSTARTWHOLE),

	        new NamedProperty(42, StringSetIDs.PSETID_Meeting, PropertyIDs.PR_OLDENDWHOLE),



            new NamedProperty(32773, StringSetIDs.PSETID_Address, PropertyIDs.PR_FILEUNDER),
	        new NamedProperty(32774, StringSetIDs.PSETID_Address, PropertyIDs.PR_FILEUNDERID),
	        new NamedProperty(32775, StringSetIDs.PSETID_Address, PropertyIDs.PR_CONTACTITEMDATA),
	        new NamedProperty(32782, StringSetIDs.PSETID_Address, PropertyIDs.PR_REFERREDBY),
	        new NamedProperty(32784, StringSetIDs.PSETID_Address, PropertyIDs.PR_DEPARTMENT),
	        new NamedProperty(32789, StringSetIDs.PSETID_Address, PropertyIDs.PR_HASPICTURE),
	        new NamedProperty(32794, StringSetIDs.PSETID_Address, PropertyIDs.PR_HOMEADDRESS),
	        new NamedProperty(32795, StringSetIDs.PSETID_Address, PropertyIDs.PR_WORKADDRESS),
	        new NamedProperty(32796, StringSetIDs.PSETID_Address, PropertyIDs.PR_OTHERADDRESS),
	        new NamedProperty(32802, StringSetIDs.PSETID_Address, PropertyIDs.PR_POSTALADDRESSID),
	        new NamedProperty(32803, StringSetIDs.PSETID_Address, PropertyIDs.PR_CONTACTCHARSET),
	        new NamedProperty(32805, StringSetIDs.PSETID_Address, PropertyIDs.PR_AUTOLOG),
	        new NamedProperty(32806, StringSetIDs.PSETID_Address, PropertyIDs.PR_FILEUNDERLIST),
	        new NamedProperty(32807, StringSetIDs.PSETID_Address, PropertyIDs.PR_EMAILLIST),
	        new NamedProperty(32808, StringSetIDs.PSETID_Address, PropertyIDs.PR_ABPEMAILLIST),
	        new NamedProperty(32809, StringSetIDs.PSETID_Address, PropertyIDs.PR_ABPARRAYTYPE),
	        new NamedProperty(32811, StringSetIDs.PSETID_Address, PropertyIDs.PR_ADDRESS_HTML),
	        new NamedProperty(32812, StringSetIDs.PSETID_Address, PropertyIDs.PR_YOMIFIRSTNAME),
	        new NamedProperty(32813, StringSetIDs.PSETID_Address, PropertyIDs.PR_YOMILASTNAME),
	        new NamedProperty(32814, StringSetIDs.PSETID_Address, PropertyIDs.PR_YOMICOMPANYNAME),
	        new NamedProperty(32832, StringSetIDs.PSETID_Address, PropertyIDs.PR_BCDISPLAYDEFINITION),
	        new NamedProperty(32833, StringSetIDs.PSETID_Address, PropertyIDs.PR_BCCARDPICTURE),
	        new NamedProperty(32837, StringSetIDs.PSETID_Address, PropertyIDs.PR_WORKADDRESSSTREET),
	        new NamedProperty(32838, StringSetIDs.PSETID_Address, PropertyIDs.PR_WORKADDRESSCITY),
	        new NamedProperty(32839, StringSetIDs.PSETID_Address, PropertyIDs.PR_WORKADDRESSSTATE),
	        new NamedProperty(32840, StringSetIDs.PSETID_Address, PropertyIDs.PR_WORKADDRESSPOSTALCODE),
	        new NamedProperty(32841, StringSetIDs.PSETID_Address, PropertyIDs.PR_WORKADDRESSCOUNTRY),
	        new NamedProperty(32842, StringSetIDs.PSETID_Address, PropertyIDs.PR_WORKADDRESSPOSTOFFICEBOX),
	        new NamedProperty(32844, StringSetIDs.PSETID_Address, PropertyIDs.PR_DLCHECKSUM),
	        new NamedProperty(32845, StringSetIDs.PSETID_Address, PropertyIDs.PR_BIRTHDAYEVENTEID),
	        new NamedProperty(32846, StringSetIDs.PSETID_Address, PropertyIDs.PR_ANIVERSARYEVENTEID),
	        new NamedProperty(32847, StringSetIDs.PSETID_Address, PropertyIDs.PR_CONTACTUSERFIELD1),
	        new NamedProperty(32848, StringSetIDs.PSETID_Address, PropertyIDs.PR_CONTACTUSERFIELD2),
	        new NamedProperty(32849, StringSetIDs.PSETID_Address, PropertyIDs.PR_CONTACTUSERFIELD3),
	        new NamedProperty(32850, StringSetIDs.PSETID_Address, PropertyIDs.PR_CONTACTUSERFIELD4),
	        new NamedProperty(32851, StringSetIDs.PSETID_Address, PropertyIDs.PR_DLNAME),
	        new NamedProperty(32852, StringSetIDs.PSETID_Address, PropertyIDs.PR_DLONEOFFMEMBERS),
	        new NamedProperty(32853, StringSetIDs.PSETID_Address, PropertyIDs.PR_DLMEMBERS),
	        new NamedProperty(32866, StringSetIDs.PSETID_Address, PropertyIDs.PR_IMADDRESS),
	        new NamedProperty(32868, StringSetIDs.PSETID_Address, PropertyIDs.PR_DLSTREAM),
	        new NamedProperty(32896, StringSetIDs.PSETID_Address, PropertyIDs.PR_EMAIL1DISPLAYNAME),
	        new NamedProperty(32898, StringSetIDs.PSETID_Address, PropertyIDs.PR_EMAIL1ADDRTYPE),
	        new NamedProperty(32899, StringSetIDs.PSETID_Address, PropertyIDs.PR_EMAIL1EMAILADDRESS),
	        new NamedProperty(32900, StringSetIDs.PSETID_Address, PropertyIDs.PR_EMAIL1ORIGINALDISPLAYNAME),
	        new NamedProperty(32901, StringSetIDs.PSETID_Address, PropertyIDs.PR_EMAIL1ORIGINALENTRYID),
	        new NamedProperty(32902, StringSetIDs.PSETID_Address, PropertyIDs.PR_EMAIL1RICHTEXTFORMAT),
	        new NamedProperty(32903, StringSetIDs.PSETID_Address, PropertyIDs.PR_EMAIL1EMAILTYPE),
	        new NamedProperty(32912, StringSetIDs.PSETID_Address, PropertyIDs.PR_EMAIL2DISPLAYNAME),
	        new NamedProperty(32913, StringSetIDs.PSETID_Address, PropertyIDs.PR_EMAIL2ENTRYID),
	        new NamedProperty(32914, StringSetIDs.PSETID_Address, PropertyIDs.PR_EMAIL2ADDRTYPE),
	        new NamedProperty(32915, StringSetIDs.PSETID_Address, PropertyIDs.PR_EMAIL2EMAILADDRESS),
	        new NamedProperty(32916, StringSetIDs.PSETID_Address, PropertyIDs.PR_EMAIL2ORIGINALDISPLAYNAME),
	        new NamedProperty(32917, StringSetIDs.PSETID_Address, PropertyIDs.PR_EMAIL2ORIGINALENTRYID),
	        new NamedProperty(32918, StringSetIDs.PSETID_Address, PropertyIDs.PR_EMAIL2RICHTEXTFORMAT),
	        new NamedProperty(32928, StringSetIDs.PSETID_Address, PropertyIDs.PR_EMAIL3DISPLAYNAME),
	        new NamedProperty(32929, StringSetIDs.PSETID_Address, PropertyIDs.PR_EMAIL3ENTRYID),
	        new NamedProperty(32930, StringSetIDs.PSETID_Address, PropertyIDs.PR_EMAIL3ADDRTYPE),
	        new NamedProperty(32931, StringSetIDs.PSETID_Address, PropertyIDs.PR_EMAIL3EMAILADDRESS),
	        new NamedProperty(32932, StringSetIDs.PSETID_Address, PropertyIDs.PR_EMAIL3ORIGINALDISPLAYNAME),
	        new NamedProperty(32933, StringSetIDs.PSETID_Address, PropertyIDs.PR_EMAIL3ORIGINALENTRYID),
	        new NamedProperty(32934, StringSetIDs.PSETID_Address, PropertyIDs.PR_EMAIL3RICHTEXTFORMAT),
	        new NamedProperty(32946, StringSetIDs.PSETID_Address, PropertyIDs.PR_FAX1ADDRTYPE),
	        new NamedProperty(32947, StringSetIDs.PSETID_Address, PropertyIDs.PR_FAX1EMAILADDRESS),
	        new NamedProperty(32948, StringSetIDs.PSETID_Address, PropertyIDs.PR_FAX1ORIGINALDISPLAYNAME),
	        new NamedProperty(32949, StringSetIDs.PSETID_Address, PropertyIDs.PR_FAX1ORIGINALENTRYID),
	        new NamedProperty(32962, StringSetIDs.PSETID_Address, PropertyIDs.PR_FAX2ADDRTYPE),
	        new NamedProperty(32963, StringSetIDs.PSETID_Address, PropertyIDs.PR_FAX2EMAILADDRESS),
	        new NamedProperty(32964, StringSetIDs.PSETID_Address, PropertyIDs.PR_FAX2ORIGINALDISPLAYNAME),
	        new NamedProperty(32965, StringSetIDs.PSETID_Address, PropertyIDs.PR_FAX2ORIGINALENTRYID),
	        new NamedProperty(32978, StringSetIDs.PSETID_Address, PropertyIDs.PR_FAX3ADDRTYPE),
	        new NamedProperty(32979, StringSetIDs.PSETID_Address, PropertyIDs.PR_FAX3EMAILADDRESS),
	        new NamedProperty(32980, StringSetIDs.PSETID_Address, PropertyIDs.PR_FAX3ORIGINALDISPLAYNAME),
	        new NamedProperty(32981, StringSetIDs.PSETID_Address, PropertyIDs.PR_FAX3ORIGINALENTRYID),
	        new NamedProperty(32984, StringSetIDs.PSETID_Address, PropertyIDs.PR_FREEBUSYLOCATION),
	        new NamedProperty(32986, StringSetIDs.PSETID_Address, PropertyIDs.PR_HOMEADDRESSCOUNTRYCODE),
	        new NamedProperty(32987, StringSetIDs.PSETID_Address, PropertyIDs.PR_WORKADDRESSCOUNTRYCODE),
	        new NamedProperty(32988, StringSetIDs.PSETID_Address, PropertyIDs.PR_OTHERADDRESSCOUNTRYCODE),
	        new NamedProperty(32989, StringSetIDs.PSETID_Address, PropertyIDs.PR_ADDRESSCOUNTRYCODE),
	        new NamedProperty(32990, StringSetIDs.PSETID_Address, PropertyIDs.PR_BIRTHDAYLOCAL),
	        new NamedProperty(32991, StringSetIDs.PSETID_Address, PropertyIDs.PR_APPTANIVERSARYLOCAL),


	        new NamedProperty("MatterID", StringSetIDs.PSETID_PA_DESKTOP, PropertyIDs.PR_MATTERID),
	        new NamedProperty("CalendarID", StringSetIDs.PSETID_PA_DESKTOP, PropertyIDs.PR_TRCALENDARID),
	        new NamedProperty("EventID", StringSetIDs.PSETID_PA_DESKTOP, PropertyIDs.PR_TREVENTID),
	        new NamedProperty("MatterName", StringSetIDs.PSETID_PA_DESKTOP, PropertyIDs.PR_MATTERNAME),
	        new NamedProperty("ClientName", StringSetIDs.PSETID_PA_DESKTOP, PropertyIDs.PR_CLIENTNAME),
	        new NamedProperty("EventType", StringSetIDs.PSETID_PA_DESKTOP, PropertyIDs.PR_EVENTTYPE),
	        new NamedProperty("WebLastModified", StringSetIDs.PSETID_PA_DESKTOP, PropertyIDs.PR_WEBLASTMODIFIED),
	        new NamedProperty("OrganizerEmail", StringSetIDs.PSETID_PA_DESKTOP, PropertyIDs.PR_ORGANIZEREMAIL),
	        new NamedProperty("ContactId", StringSetIDs.PSETID_PA_DESKTOP, PropertyIDs.PR_TRCONTACTID),
            new NamedProperty("ContactGroupId", StringSetIDs.PSETID_PA_DESKTOP, PropertyIDs.PR_TRCONTACTGROUPID),
   	        new NamedProperty(32769, StringSetIDs.PSETID_PA_DESKTOP, PropertyIDs.PR_TEMPORARYENTRYID),
            new NamedProperty("ProductFamily", StringSetIDs.PSETID_PA_DESKTOP, PropertyIDs.PR_PRODUCTFAMILY),
            new NamedProperty("FolderClientName", StringSetIDs.PSETID_PA_DESKTOP, PropertyIDs.PR_FOLDERCLIENTNAME),
            new NamedProperty("FolderClientID", StringSetIDs.PSETID_PA_DESKTOP, PropertyIDs.PR_FOLDERCLIENTID),
	        new NamedProperty("TRCategories", StringSetIDs.PSETID_PA_DESKTOP, PropertyIDs.PR_TRCATEGORIES)
        };

        /// <summary>
        /// Gets the ids for the pairs of names and guids provided.
        /// </summary>
        /// <param name="namesGuids">Array of the name-guid pairs to find ids for</param>
        /// <param name="createIfMissing">Whether to create a property for any missing pair</param>
        /// <returns>An array of 32 bit property ids</returns>
		public uint[] GetIdsForNames(object[,] namesGuids, bool createIfMissing)
		{

			// A null or empty array asks for every known identifier rather than for none. Length
			// counts all cells, so it is zero only when the array has no rows or no columns.
			if (namesGuids == null || namesGuids.Length == 0)
			{
				// Returns one identifier per table entry in list order, including entries appended
				// by earlier calls that created them.
				return Properties.Select(p => p.Identifier).ToArray();
			}

			// Exactly one identifier is added per input row, so each output index matches the row
			// index in namesGuids.
			var result = new List<uint>();

			// Walks the first dimension by its own bounds, so an array whose first index is not
			// zero is still read row by row. Column 0 is read as the name and column 1 as the GUID
			// bytes.
			for (var x = namesGuids.GetLowerBound(0); x <= namesGuids.GetUpperBound(0); x++)
			{
				// find the property that matches the name and guid pair
				NamedProperty f = Properties
					.FirstOrDefault(p =>
					{
						// The GUID column is parsed inside the predicate, so it is rebuilt for
						// every table entry tested. A cell that is not a byte array makes every
						// entry fail to match.
						var guidBytes = namesGuids[x, 1] as byte[];
						if (guidBytes == null)
						{
							// Reporting no match for a missing GUID leaves f null, which sends the
							// row to the create branch or the zero branch below.
							return false;
						}
						// new Guid(byte[]) needs exactly 16 bytes and throws ArgumentException for
						// any other length, which ends the whole call.
						var g = new Guid(guidBytes);
						// Names are compared through their ToString() forms with ordinal,
						// case-sensitive string equality, and the GUID must also match. The same
						// name under two property sets therefore stays two separate entries.
						return p.PropertyName.ToString() == namesGuids[x, 0].ToString()
						       && p.Guid == g;
					});

				// if we want to create new ones if not found.
				if (f == null && createIfMissing)
				{
					// create using the next available id
					f = new NamedProperty(
						namesGuids[x, 0],
						new Guid(namesGuids[x, 1] as byte[]),
						NextIds(1).First());

					// NextIds is lazy, so First() pulls exactly one value and advances the shared
					// counter by one. Appending the entry to this instance's table makes it
					// visible to later GetIdsForNames calls, to GetNamesForIds and to the Find
					// overloads, so the same pair is not created a second time.
					Properties.Add(f); // remember for next time so we don't create it twice
					result.Add(f.Identifier); // return the newly created id
				}
				else if (f != null) // if found, return the found id
				{
					// An existing match returns its stored identifier, and createIfMissing has no
					// effect for that row.
					result.Add(f.Identifier);
				}
				else // if not found, and not asked to create it, return empty default. 
				{
					// Zero marks an unresolved row while keeping the output aligned with the
					// input. Callers must test for zero rather than expect a shorter array.
					result.Add(0x0);
				}
			}

			// For n input rows the array has n entries. For example, three rows where only the
			// second is unknown and creation is off give [id1, 0, id3].
			return result.ToArray();
		}

		/// <summary>
		/// Gets the name and guid for each id in the array of properties
		/// </summary>
		/// <param name="ids">An optional id list</param>
		/// <param name="guid">An optional guid to filter by</param>
		/// <returns>An array of object[], with 0:propertyname, 1:guid[] and 2:id</returns>
		public object[,] GetNamesForIds(uint[] ids, byte[] guid) {
			// Holds the entries to report. Depending on the filters it is a new list or the table
			// itself, and when ids are given it can contain null placeholders.
			List<NamedProperty> props;

			// filter by ids, if provided.
			if (ids != null) {
				// Each requested id maps to the first table entry whose upper 16 bits are equal,
				// so the lower 16 bits of both values are ignored. For example, a request for
				// 0x91000003 finds an entry whose identifier is 0x91000000. An id with no match
				// yields a null slot, keeping one slot per requested id.
				props = ids.Select(id => Properties.FirstOrDefault(p => (p.Identifier & 0xFFFF0000) == (id & 0xFFFF0000))).ToList();

				// filter by guid if provided
				if (guid != null) {
					// The GUID is parsed once, outside the filter, and reused for every slot; it
					// must be 16 bytes.
					var g = new Guid(guid);
					// Null slots survive the GUID filter, but matched entries from another set are
					// removed. In that case the result can have fewer rows than ids and no longer
					// lines up with them.
					props = props.Where(p => p == null || p.Guid == g).ToList();
				}
			}
			// filter by guid, if provided.
			else if (guid != null) {
				var g = new Guid(guid);
				// Without ids, the GUID alone selects every entry of that property set, in table
				// order.
				props = Properties.Where(p => p.Guid == g).ToList();
			}
			// don't filter.
			else {
				// No copy is made, so the loop below reads the live table directly.
				props = Properties;
			}

			// Rows are sized to the filtered count, and the three columns hold the name, the GUID
			// bytes and the identifier.
			var names = new object[props.Count, 3];

			var i = 0;
			// Fills rows in list order, with i tracking the row index because foreach provides
			// none.
			foreach (var prop in props) {
				// A null slot from an unmatched id becomes a row with a null name, a null GUID and
				// identifier 0.
				names[i, 0] = prop == null ? null : prop.PropertyName;
				// Guid.ToByteArray() returns a new 16-byte array in the layout that new
				// Guid(byte[]) reads, so the bytes can be passed back into the GUID-taking methods
				// unchanged.
				names[i, 1] = prop == null ? null : prop.Guid.ToByteArray();
				names[i, 2] = prop == null ? 0 : prop.Identifier;
				i++;
			}

			// Returns a rectangular array with one row per entry of props.
			return names;
		}

		/// <summary>
		/// Hands out identifiers from the shared static counter, putting the counter value in the
		/// upper 16 bits and leaving the lower 16 bits zero. Starting at 0x9100, NextIds(2) yields
		/// 0x91000000 and then 0x91010000 and leaves the counter at 0x9102. This is an iterator, so
		/// no value is reserved until the sequence is enumerated.
		/// </summary>
		public IEnumerable<uint> NextIds(uint count) {
			// count-- > 0 tests before it decrements, so the loop runs exactly count times and a
			// count of 0 yields nothing. The unsigned wrap after the last test is never read.
			while (count-- > 0)
			{
				// a property id is 16 bits!
				uint propId = (NextPropID << 16);
				// always increment the property ID
				NextPropID++;
				// The counter is already advanced when a value is yielded. Each value a caller
				// takes is therefore spent, even if the caller then stops enumerating or discards
				// it.
				yield return propId;
			}
		}

		public Property Find(uint id)
        {
			// Matches the full 32-bit identifier exactly, unlike GetNamesForIds, which compares
			// only the upper 16 bits.
			NamedProperty property = Properties.FirstOrDefault(x => x.Identifier == id);
			// A miss does not return null but a plain Property built from the id. Callers get a
			// result for any identifier and cannot take it as proof of a table entry.
			return property ?? new Property(id);
		}

		public Property Find(object name)
        {
			// Searches by name alone across all property sets, so if several sets held the same
			// name, the earliest entry in the table would be returned. A name whose string form is
			// empty returns null without scanning, as does a name with no match.
			return string.IsNullOrEmpty(name.ToString()) ? null : Properties.FirstOrDefault(x => x.PropertyName.ToString() == name.ToString());
		}

		public Property Find(object name, Guid guid)
        {
		    // Uses the same string comparison of names as GetIdsForNames plus an exact GUID match,
		    // so a name is resolved within one property set. An empty string form returns null
		    // without scanning.
		    return string.IsNullOrEmpty(name.ToString()) ? null : 
                Properties.FirstOrDefault(x => x.PropertyName.ToString() == name.ToString() && x.Guid == guid);
		}
	}
}
