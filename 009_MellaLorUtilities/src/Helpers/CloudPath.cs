using MellaLor.Utilities.Extensions;

namespace MellaLor.Utilities.Helpers
{
    public static class CloudPath
    {
        /// <summary>
        /// The service path of a local path: the part below the namespace extension root, which
        /// starts with the product's folder name ("C:\Users\me\Docs\a.txt" gives "Docs\a.txt").
        /// A path outside the root is already a service path and only loses leading separators.
        /// </summary>
        public static string HttpPath(string localPath)
        {
            if (localPath == null)
                return null;
            return localPath.TrimStart(NamespaceExtensions.Constants.RootPathBase).TrimStart('\\', '/');
        }
    }
}
