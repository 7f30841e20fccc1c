/*
 * Produces a fixed set of MAPI property values for a calendar occurrence. Each value is made by
 * looking up a property definition in the PersistentNamedPropertyManager and calling Clone on it
 * with a constant. The one exception is the sent-representing name, which comes from the shared
 * resource strings, so repeated calls yield the same contents.
 */
using System.Collections.Generic;
using MellaLor.ExtendedMapi.Business;

namespace MellaLor.ExtendedMapi.Helpers.PropertyGenerators
{
    public class StaticPropertyGenerator : PropertyGenerator
    {
        private readonly string _productName;

        public StaticPropertyGenerator(string productName)
        {
            _productName = productName;
        }

        /// <summary>
        /// Builds a new list on every call, so each caller gets its own array. Find is expected to
        /// return a definition for every listed ID, because its result is used directly.
        /// </summary>
        public override
            Property[] GeneratePropertyList(CalendarOccurrence occurrence, List<uint> propsToDelete,
                                           PersistentNamedPropertyManager propManager, bool getCall, byte[] folderClientId)
        {
            // The entries appear in the returned array in exactly this order.
            var props = new List<Property>
            {
                propManager.Find(PropertyIDs.PR_OBJECT_TYPE).Clone(MAPIObjectType.MAPI_MESSAGE),
                propManager.Find(PropertyIDs.PR_HAS_ATTACH).Clone(false),
                propManager.Find(PropertyIDs.PR_ROW_TYPE).Clone(RowType.TBL_LEAF_ROW),
                propManager.Find(PropertyIDs.PR_DEPTH).Clone(0),
                propManager.Find(PropertyIDs.PR_MESSAGE_CLASS).Clone("IPM.Appointment.MellaLor"),
                propManager.Find(PropertyIDs.PR_CONTENT_COUNT).Clone(0),
                propManager.Find(PropertyIDs.PR_SELECTABLE).Clone(true),
                propManager.Find(PropertyIDs.PR_SUBFOLDERS).Clone(0),
                propManager.Find(PropertyIDs.PR_STATUS).Clone(0),
                propManager.Find(PropertyIDs.PR_ASSOC_CONTENT_COUNT).Clone(0),
                propManager.Find(PropertyIDs.PR_HIDDEN).Clone(false),
                propManager.Find(PropertyIDs.PR_DISPLAY_TYPE).Clone(DisplayTypes.DT_FOLDER),
                propManager.Find(PropertyIDs.PR_EXTENDED_FOLDER_FLAGS).Clone(new byte[6] { 0x01, 0x04, 0, 0, 0, 0 }),
                propManager.Find(PropertyIDs.PR_CONTAINER_HIERARCHY).Clone(1),
                propManager.Find(PropertyIDs.PR_FOLDER_ASSOCIATED_CONTENTS).Clone(1),
                propManager.Find(PropertyIDs.PR_ACCESS).Clone(7),
                propManager.Find(PropertyIDs.PR_SENT_REPRESENTING_NAME).Clone(
                    ProductConnection._resourceStrings.GetResourceByKey("DAV.Calendar.Event.SentRepresentingName")),
                propManager.Find(PropertyIDs.PR_CONTENT_UNREAD).Clone(0),
                propManager.Find(PropertyIDs.PR_ICON_INDEX).Clone(1024), // icon
                propManager.Find(PropertyIDs.PR_MSG_STATUS).Clone(0),
                propManager.Find(PropertyIDs.PR_SENSITIVITY).Clone(0), // 0 == "Normal"
                propManager.Find(PropertyIDs.PR_SIDEEFFECTS).Clone(369), // this 369 thing is a bitmask
                propManager.Find(PropertyIDs.PR_ACCESS_LEVEL).Clone(1),
                propManager.Find(PropertyIDs.PR_BUSYSTATUS).Clone(0)
            };

            return props.ToArray();
        }
    }
}
