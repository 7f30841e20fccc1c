/*
 * Groups the uint codes used elsewhere in the library into four structs: display types, object
 * types, table row types and folder types. The structs carry no instance data; each member is a
 * public static field, not a const, so it cannot serve as a switch case label.
 */
namespace MellaLor.ExtendedMapi.Helpers
{
    /// <summary>
    /// The low values 0 to 6 are plain codes, not bit flags. The next group sits in bits 16 to 18.
    /// The last three values are single bits starting at bit 24, so they can be OR-ed onto a code
    /// from the other groups.
    /// </summary>
    internal struct DisplayTypes
    {
        public static uint DT_MAILUSER = 0x00000000;
        public static uint DT_DISTLIST = 0x00000001;
        public static uint DT_FORUM = 0x00000002;
        public static uint DT_AGENT = 0x00000003;
        public static uint DT_ORGANIZATION = 0x00000004;
        public static uint DT_PRIVATE_DISTLIST = 0x00000005;
        public static uint DT_REMOTE_MAILUSER = 0x00000006;

        /// <summary>
        /// These values are consecutive rather than single bits, so DT_LOCAL (0x00030000) equals
        /// DT_MODIFIABLE | DT_GLOBAL. Compare them after masking the whole field instead of testing
        /// one bit.
        /// </summary>
        public static uint DT_MODIFIABLE = 0x00010000;
        public static uint DT_GLOBAL = 0x00020000;
        public static uint DT_LOCAL = 0x00030000;
        public static uint DT_WAN = 0x00040000;
        public static uint DT_NOT_SPECIFIC = 0x00050000;

        /// <summary>
        /// Each value is one distinct bit (0x01, 0x02, 0x04 shifted left by 24), so several can be
        /// combined without clashing.
        /// </summary>
        public static uint DT_FOLDER = 0x01000000;
        public static uint DT_FOLDER_LINK = 0x02000000;
        public static uint DT_FOLDER_SPECIAL = 0x04000000;
    }

    internal struct MAPIObjectType
    {
        public static uint MAPI_STORE = 0x00000001;
        public static uint MAPI_ADDRBOOK = 0x00000002;
        public static uint MAPI_FOLDER = 0x00000003;
        public static uint MAPI_ABCONT = 0x00000004;
        public static uint MAPI_MESSAGE = 0x00000005;
        public static uint MAPI_MAILUSER = 0x00000006;
        public static uint MAPI_ATTACH = 0x00000007;
        public static uint MAPI_DISTLIST = 0x00000008;
        public static uint MAPI_PROFSECT = 0x00000009;
        public static uint MAPI_STATUS = 0x0000000A;
        public static uint MAPI_SESSION = 0x0000000B;
        public static uint MAPI_FORMINFO = 0x0000000C;
    }

    internal struct RowType
    {
        /// <summary>
        /// Values start at 1, so a zero row type matches none of these.
        /// </summary>
        public static uint TBL_LEAF_ROW = 0x00000001;
        public static uint TBL_EMPTY_CATEGORY = 0x00000002;
        public static uint TBL_EXPANDED_CATEGORY = 0x00000003;
        public static uint TBL_COLLAPSED_CATEGORY = 0x00000004;
    }

    internal struct FolderType
    {
        public static uint FOLDER_ROOT = 0x00000000;    // root folder 
        public static uint FOLDER_GENERIC = 0x00000001;    // this is a standard folder 
        public static uint FOLDER_SEARCH = 0x00000002;    // virtual search folder 
    }
}
