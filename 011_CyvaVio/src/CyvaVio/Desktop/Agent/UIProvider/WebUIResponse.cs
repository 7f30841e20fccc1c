/*
 * Three plain data holders, each pairing a payload (a string, a signon list with a profile
 * identifier, or a token) with a Closed, Responded or Error outcome.
 */
using System;
using MellaLor.Utilities.ElvoLix.Signon;

namespace CyvaVio.Desktop.Agent.UIProvider
{
    public class WebUIResponse
    {
        /// <summary>
        /// Each class nests its own ResponseType, so these enums are separate types and a value
        /// from one needs a cast to become another.
        /// </summary>
        public enum ResponseType
        {
            Closed,
            Responded,
            Error
        }

        public string Data { get; set; }
        public ResponseType Type { get; set; }
    }
    public class MultiSignonDataResponse
    {
        public enum ResponseType
        {
            Closed,
            Responded,
            Error
        }

        public SignonList SignonList { get; set; }
        public ResponseType Type { get; set; }
        public string ProfileIdentifier { get; set; } 
    }

    public class TransferTokenResponse
    {
        public enum ResponseType
        {
            Closed,
            Responded,
            Error
        }

        public string Token { get; set; }
        public ResponseType Type { get; set; }
    }
}
