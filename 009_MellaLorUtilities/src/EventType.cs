/*
 * Enumerates event kinds with explicit values, None at 0 through ClientAppointment at 4.
 */
namespace MellaLor.Utilities
{
    public enum EventType
    {
        None = 0,
        Default = 1,
        DeadlineCalculator = 2,
        Task = 3,
        ClientAppointment = 4,
    }
}
