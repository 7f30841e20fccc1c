namespace MellaLor.Utilities.Helpers
{
    public static class IOTypeExtensions
    {
        /// <summary>The same as WindowsOSHelper.GetIOType(path): Folder for a directory, File otherwise.</summary>
        public static IOTypes GetIOType(this string path)
        {
            return WindowsOSHelper.GetIOType(path);
        }
    }
}
