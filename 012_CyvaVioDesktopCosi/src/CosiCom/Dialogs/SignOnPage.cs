using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace CyvaVio.DesktopCosi.CosiCom.Dialogs
{
    /// <summary>
    /// Under Mono the WinForms WebBrowser shows no page, so the sign-on and registration dialogs
    /// fetch the page themselves: GET it, or POST the fields its form would post, and read what the
    /// page hands back (the value in its returnvalue element, which the page passes to
    /// external.GetValue) or shows (the text of an element by id).
    /// </summary>
    internal static class SignOnPage
    {
        public static bool WithoutBrowser
        {
            get { return Type.GetType("Mono.Runtime") != null; }
        }

        /// <summary>
        /// fields null: a GET; otherwise a form POST of the fields to the same address.
        /// </summary>
        public static string Fetch(string url, NameValueCollection fields)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                return fields == null
                    ? client.DownloadString(url)
                    : Encoding.UTF8.GetString(client.UploadValues(url, "POST", fields));
            }
        }

        /// <summary>
        /// The value the page hands to its return function, or null when it hands none.
        /// </summary>
        public static string ReturnValue(string page)
        {
            var match = Regex.Match(page ?? string.Empty, "<input[^>]*id=\"returnvalue\"[^>]*value=\"([^\"]*)\"");
            return match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value) : null;
        }

        /// <summary>
        /// The text of the page's element with the id, or null.
        /// </summary>
        public static string ElementText(string page, string id)
        {
            var match = Regex.Match(page ?? string.Empty, "id=\"" + id + "\"[^>]*>([^<]*)<");
            return match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value) : null;
        }
    }
}
