using System;
using System.Collections.Generic;
using System.Linq;

namespace MellaLor.Utilities.ElvoLix.Calendar
{
    /// <summary>
    /// Asks for the identifiers of the cached items of a client's calendar.
    /// </summary>
    [Serializable]
    public class CalDavGetIdsRequest
    {
        public string ClientId { get; set; }
    }

    [Serializable]
    public class CalDavGetIdsResponse
    {
        public CalDavGetIdsResponse()
        {
            Identifiers = new List<string>();
        }

        public CalDavGetIdsResponse(IEnumerable<string> identifiers)
        {
            Identifiers = identifiers != null ? identifiers.ToList() : new List<string>();
        }

        public List<string> Identifiers { get; set; }
    }
}
