using System;

namespace MellaLor.Utilities.ElvoLix.Files
{
    /// <summary>
    /// Asks for the folder tree below Path. Client limits the query to one account; MatterId and
    /// MatterUrl name the matter whose tree is asked for.
    /// </summary>
    [Serializable]
    public class FolderTreeRequest
    {
        public string Path { get; set; }

        public string Client { get; set; }

        public string MatterId { get; set; }

        public string MatterUrl { get; set; }

        public bool RefreshCache { get; set; }

        public bool FoldersOnly { get; set; }

        public FolderTreeRequest Clone()
        {
            return (FolderTreeRequest)MemberwiseClone();
        }
    }
}
