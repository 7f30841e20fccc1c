using System;
using System.Net;

namespace MellaLor.Utilities.ElvoLix.Calendar
{
    /// <summary>
    /// A file extension the service accepts as a calendar attachment.
    /// </summary>
    [Serializable]
    public class FileTypes
    {
        public FileTypes()
        {
        }

        public FileTypes(string fileExtension)
        {
            FileExtension = fileExtension;
        }

        public string FileExtension { get; set; }
    }

    /// <summary>
    /// Asks for the file types of a client's calendar.
    /// </summary>
    [Serializable]
    public class FileTypesRequest
    {
        public string ResourcePath { get; set; }

        public string ClientId { get; set; }
    }

    /// <summary>
    /// Answer to a file types request; the status travels here as well, since only the types
    /// themselves are serialized with the list.
    /// </summary>
    public class FileTypesResponse
    {
        public FileTypesList FileTypes { get; set; }

        public HttpStatusCode StatusCode { get; set; }
    }
}
