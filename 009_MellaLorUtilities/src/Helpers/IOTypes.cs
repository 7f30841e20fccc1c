namespace MellaLor.Utilities.Helpers
{
    /// <summary>
    /// The values are separate bits, 1 and 2, but the enum has no Flags attribute.
    /// </summary>
    public enum IOTypes
    {
        Folder = 0x01,
        File = 0x02,
        // Other spellings used by callers.
        Directory = Folder,
        directory = Folder,
        IOFolder = Folder,
        IOFile = File
    }
}
