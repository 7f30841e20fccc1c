/*
 * Abstract contract for turning one calendar occurrence, plus a flag, into an array of attachment
 * messages.
 */
using MellaLor.ExtendedMapi.Business;
using MellaLor.ExtendedMapi.Helpers.PropertyGenerators;

namespace MellaLor.ExtendedMapi.Helpers.ObjectAggregators
{
    public abstract class ObjectAggregator
    {
        public abstract AttachmentMessage[] GenerateObjectList(CalendarOccurrence occurrence, bool getCall);
    }
}
