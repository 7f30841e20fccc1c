/*
 * Builds the message-flags property for a calendar occurrence. The value starts at 1 and gains 16
 * when the occurrence has exception occurrences or the event has attachments.
 */
using System.Collections.Generic;
using System.Linq;
using MellaLor.ExtendedMapi.Business;
using MellaLor.ExtendedMapi.Helpers.Recurrence;

namespace MellaLor.ExtendedMapi.Helpers.PropertyGenerators
{
	class MessageFlagsGenerator : PropertyGenerator
	{
		public override Property[] GeneratePropertyList(CalendarOccurrence occurrence, List<uint> propsToDelete, PersistentNamedPropertyManager propManager, bool getCall, byte[] folderClientId)
		{
			var hasModifiedInstances = RecurUtilities.GetModifiedInstances(occurrence).Any();
			var hasAttachments = occurrence.Event.Attachments.Any();

			int messageFlags = 1;

			// With no exceptions and no attachments the value stays 1; with either one, or both,
			// it becomes 17.
			if (hasModifiedInstances || hasAttachments)
				messageFlags += 16;

			var updatedProperties = new[]
				{
					new Property(PropertyIDs.PR_MESSAGE_FLAGS).Clone(messageFlags)
				};

			return updatedProperties;
		}
	}
}
