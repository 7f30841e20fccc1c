/*
 * Declares the event handler type that receives one CalendarDataChange per call.
 */
namespace MellaLor.Utilities.ElvoLix.Notifications
{
    public delegate void CalendarDataChangedEventHandler(CalendarDataChange calendarDataChange);
}
