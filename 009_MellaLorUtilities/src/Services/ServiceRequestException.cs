using System;

namespace MellaLor.Utilities.Services
{
    /// <summary>
    /// A request to the service failed; Code is the HTTP-like status of the failure (403, 404, ...).
    /// </summary>
    public class ServiceRequestException : Exception
    {
        public ServiceRequestException(int code, string message)
            : base(message)
        {
            Code = code;
        }

        public int Code { get; private set; }
    }
}
