/*
 * A multi-step response typed on CalDavFilePaths, adding no members of its own.
 */
namespace MellaLor.Utilities.ElvoLix.Calendar
{
    public class CalDavDeleteResponse : MultiStepResponse<CalDavFilePaths>
    {
    }
}
