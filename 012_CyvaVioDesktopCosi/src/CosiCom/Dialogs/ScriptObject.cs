using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;
using CyvaVio.DesktopCosi.Helpers;

namespace CyvaVio.DesktopCosi.CosiCom.Dialogs
{
    /// <summary>
    /// This class will be made available to JavaScript
    /// running in the parent browser. It will be called
    /// by webpages running in the same domain.
    /// </summary>
    [ComVisible(true)]
    public class ScriptObject
    {
        /// <summary>
        /// The handler receives the token extracted from the page's JSON, not the raw JSON string.
        /// </summary>
        public delegate void ValueHandler(String value); // delegate signature
        private ValueHandler _handler;

        public ScriptObject(ValueHandler handler)
        {
            _handler = handler;
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public void GetValue(string value)
        {
            // Parsing the JSON here means the handler only ever gets the token string.
            string signonToken = ExtractSignonToken(value);
            _handler(signonToken);
        }

        /// <summary>
        /// Deserialize the json string to return the sign on token
        /// </summary>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        internal string ExtractSignonToken(string jsonString)
        {
            //NOTE: convert single quote cerds to double quotes
            jsonString = jsonString.Replace("'", "\"");

            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
            // Returns null when the JSON has no SignonToken member.
            SignOnTokenResponse returnValue = Serializer.Deserialize<SignOnTokenResponse>(stream);
            return returnValue.SignonToken;
        }
    }

    [DataContract]
    class SignOnTokenResponse
    {
        [DataMember]
        public string SignonToken { get; set; }
    }
}
