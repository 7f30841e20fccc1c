/*
 * Checks whether an item update changes only a small fixed set of store and reminder properties.
 * It builds a list of differences between the old and new properties, then rejects the update if
 * that list is empty or holds any identifier outside the allowed set, logging the offending
 * identifiers.
 */
using System.Collections.Generic;
using System.Linq;

namespace MellaLor.ExtendedMapi.Helpers.DeadlineAssistant
{
    public static class DAUtilities
    {
		/// <summary>
		/// Identifiers an update may change and still be accepted; every other identifier in the
		/// difference list causes rejection.
		/// </summary>
		private static readonly uint[] allowedDAPropIDs = new uint[]
		{
			PropertyIDs.PR_STORE_SUPPORT_MASK,
			PropertyIDs.PR_STORE_RECORD_KEY,
			PropertyIDs.PR_STORE_ENTRYID,
			PropertyIDs.PR_REMINDERSET,
			PropertyIDs.PR_REMINDERSIGNALTIME
		};

		/// <summary>
		/// Is this DA update request was occured because the user updated the description field or another properties which are not allowed to save as DA.
		/// </summary>
		public static bool ChangesAreAllowed(Property[] properties, IEnumerable<Property> newProperties)
		{
            List<Property> props = new List<Property>();
            List<Property> propsLeft = new List<Property>(properties);

            foreach (Property newProp in newProperties)
            {
                Property existingProp = propsLeft.FirstOrDefault(p => p.Identifier == newProp.Identifier);
                if (existingProp == null)
                {
                    // A property with no old counterpart counts as a change unless it is an empty
                    // or null string, so adding "" is ignored.
                    if (!(newProp.Value is string) || !string.IsNullOrEmpty((string) newProp.Value))
                    {
                        props.Add(newProp);
                    }
                    continue;
                }

                if (!existingProp.ValueEquals(newProp))
                {
                    props.Add(newProp);
                }
                // Each old property is removed once matched, so old properties never matched by
                // any new one stay in propsLeft.
                propsLeft.Remove(existingProp);
            }

            // Old properties missing from the new set count only if they were non-empty strings; a
            // dropped number or empty string is not a change.
            props.AddRange(propsLeft.Where(p => p.Value is string && !string.IsNullOrEmpty((string) p.Value)));

            // No difference at all also returns false.
            if (props.Count == 0 || props.Any(prop => !allowedDAPropIDs.Contains(prop.Identifier)))
            {
                if (Utilities.Context.Current.Logger.IsDebugEnabled)
                {
                    Utilities.Context.Current.Logger.DebugFormat(
                        "Deadline Assistant event contains properties not allowed for saving: {0}",
                        GetRestrictedPropertiesString(props));
                }
                return false;
            }

		    return true;
		}

        private static string GetRestrictedPropertiesString(List<Property> diffProperties)
        {
            return string.Join(", ",
                diffProperties.Where(p => !allowedDAPropIDs.Contains(p.Identifier)).Select(p => string.Format("0x{0:X8}", p.Identifier)));
        }
    }
}
