namespace MellaLor.Win32
{
    /// <summary>Shell change events passed to SHChangeNotify (the SHCNE_* values).</summary>
    public enum HChangeNotifyEventID
    {
        SHCNE_UPDATEDIR = 0x00001000,
        SHCNE_RENAMEFOLDER = 0x00020000
    }
}
