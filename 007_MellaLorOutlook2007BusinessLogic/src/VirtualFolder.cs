namespace MellaLor.Outlook2007.BusinessLogic
{
    /// <summary>
    /// A folder of the service that is not an Outlook folder (a matter picked on the server, e.g. in the
    /// browse dialog), described as the drop rules read a folder: whether it lies in the product's tree,
    /// whether it takes items, its Outlook-style path, and the names of its product store and client.
    /// </summary>
    public class VirtualFolder
    {
        public bool IsTrFolder { get; set; }

        public bool IsReadOnly { get; set; }

        public string FolderPath { get; set; }

        public string GetRootName { get; set; }

        public string GetRootClientName { get; set; }
    }
}
