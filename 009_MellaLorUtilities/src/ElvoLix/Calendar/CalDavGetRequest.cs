using System;
using System.Collections.Generic;
using System.Linq;

namespace MellaLor.Utilities.ElvoLix.Calendar
{
    /// <summary>
    /// Asks for calendar items of a calendar; an empty Identifiers list asks for all of them. With
    /// NamedPipe the items come through a named pipe whose id the response carries.
    /// </summary>
    [Serializable]
    public class CalDavGetRequest
    {
        public CalDavGetRequest()
        {
            Identifiers = new List<string>();
        }

        public CalDavGetRequest(string resourcePath, bool namedPipe, IEnumerable<string> identifiers)
        {
            ResourcePath = resourcePath;
            NamedPipe = namedPipe;
            Identifiers = identifiers != null ? identifiers.ToList() : new List<string>();
        }

        public string ResourcePath { get; set; }

        public string ClientId { get; set; }

        public bool NamedPipe { get; set; }

        public List<string> Identifiers { get; set; }

        public CalDavGetRequest Clone()
        {
            return (CalDavGetRequest)MemberwiseClone();
        }
    }

    /// <summary>
    /// Calendar items as text, or the id of the named pipe they are sent through.
    /// </summary>
    [Serializable]
    public class CalDavGetResponse
    {
        public CalDavGetResponse()
        {
        }

        public CalDavGetResponse(string responseString, int statusCode, bool namedPipe)
        {
            ResponseString = responseString;
            StatusCode = statusCode;
            NamedPipe = namedPipe;
        }

        public string ResponseString { get; set; }

        public int StatusCode { get; set; }

        public bool NamedPipe { get; set; }
    }
}
