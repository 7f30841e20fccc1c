/*
 * Enumerates connection states with implicit consecutive values, Active at 0 through Initializing
 * at 9.
 */
namespace MellaLor.Utilities.Helpers
{
    public enum ConnectionState
    {
        Active      = 0,
        Connected   ,
        ConnectQuery,
        Shadowing   ,
        Disconnected,
        Idle        ,
        Listening   ,
        Reset       ,
        Down        ,
        Initializing
    }
}
