/*
 * Serves folder metadata by passing each request straight to a FilesHandler built on the given
 * channel; the class holds no other state, so ClearItem and Clear have nothing to clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MellaLor.Utilities.Services;
using MellaLor.Utilities.Jabber;
using log4net;

namespace MellaLor.Utilities.ElvoLix.Files
{
    class FolderContentFactoryDirect : IFolderContentFactory, IDisposable
    {
        private FilesHandler _fileHandler;

        public FolderContentFactoryDirect(ElvoLixChannel channel)
        {
            _fileHandler = new FilesHandler(channel);
        }

        public FolderContentMetaData GetFolderContentMetaData(FolderMetaDataRequest request)
        {
            // An empty list yields a new default FolderContentMetaData rather than null.
            return GetFolderContentMetaDataList(request).FirstOrDefault() ?? new FolderContentMetaData();
        }

        public List< FolderContentMetaData> GetFolderContentMetaDataList(FolderMetaDataRequest request)
        {
            return _fileHandler.GetFolders(request);
        }
        
        public void ClearItem(string path)
        {
        }

        public void Clear()
        {
        }

        public void Dispose()
        {
            // Clearing the field makes a second Dispose do nothing; lookups after disposal throw
            // NullReferenceException.
            if (_fileHandler != null)
            {
                _fileHandler.Dispose();
                _fileHandler = null;
            }
        }
    }
}
