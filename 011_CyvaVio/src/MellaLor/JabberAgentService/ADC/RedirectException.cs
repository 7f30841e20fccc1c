using System;
using System.Net;

namespace MellaLor.JabberAgentService.ADC
{
    /// <summary>
    /// The session start was answered with a redirect: Location is where to start it instead.
    /// </summary>
    public class RedirectException : Exception
    {
        public RedirectException(HttpWebResponse response)
            : base(string.Format("The web service moved to {0}.", response == null ? null : response.Headers[HttpResponseHeader.Location]))
        {
            Location = response == null ? null : response.Headers[HttpResponseHeader.Location];
        }

        public string Location { get; private set; }
    }
}
