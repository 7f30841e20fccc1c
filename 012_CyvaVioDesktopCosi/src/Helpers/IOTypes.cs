/*
 * Tells folders from files. Values start at 1, so the default value 0 matches neither.
 */
namespace CyvaVio.DesktopCosi.Helpers
{
    internal enum IOTypes
    {
        Folder = 1,
        File = 2
    }
}
