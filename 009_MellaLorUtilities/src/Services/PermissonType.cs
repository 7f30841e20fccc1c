/*
 * Permission kinds with explicit values, Delete at 0 through Modify at 4.
 */
namespace MellaLor.Utilities.Services
{
    public enum PermissonType
    {
        Delete = 0,
        Read = 1,
        Write = 2,
        Create = 3,
        Modify = 4
    }
}
