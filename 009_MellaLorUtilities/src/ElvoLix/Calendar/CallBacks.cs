/*
 * Declares a callback type that is handed one CalDavGetResponse.
 */
using MellaLor.Utilities.ElvoLix.Files;

namespace MellaLor.Utilities.ElvoLix.Calendar
{
    public delegate void CalendarDataCallback(CalDavGetResponse response);
}
