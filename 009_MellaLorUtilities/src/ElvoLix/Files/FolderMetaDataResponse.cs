using System;
using System.Collections.Generic;
using MellaLor.Utilities.Services;

namespace MellaLor.Utilities.ElvoLix.Files
{
    [Serializable]
    public class FolderMetaDataResponse
    {
        public List<FolderContentMetaData> MetaData { get; set; }
    }
}
