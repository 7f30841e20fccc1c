// Stand-in replacing the Ical.Net 2.x library: Ical.Net.DataTypes.Attachment, the ATTACH value
// (RFC 5545 3.8.1.1): a URI, or inline data written as ENCODING=BASE64;VALUE=BINARY.
// Written from the callers and RFC 5545.
using System;
using Ical.Net.General;
using Ical.Net.Interfaces.DataTypes;

namespace Ical.Net.DataTypes
{
    public class Attachment : IAttachment
    {
        public Attachment()
        {
        }

        /// <summary>The parameters written with the value (FMTTYPE, X-FILENAME, ...); ENCODING and
        /// VALUE follow from whether Data or Uri is set.</summary>
        public CalendarParameterList Parameters { get; } = new CalendarParameterList();

        public Uri Uri { get; set; }

        public byte[] Data { get; set; }
    }
}
