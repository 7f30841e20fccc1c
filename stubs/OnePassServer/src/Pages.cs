// Plain stand-in for a sign-in service (the sign-on service 012 CyvaVio.DesktopCosi calls): its login
// page and registration page. After a sign-on the login page hands {'SignonToken':'...'} to the
// function named by returnfunction (the desktop passes external.GetValue); the value also stands in
// the page as <input id="returnvalue">, where a client without a script host reads it.
using System.Collections.Specialized;
using System.Net;
using System.Text.RegularExpressions;

namespace OnePassServer
{
    public static class Pages
    {
        private const string DefaultReturnFunction = "external.GetValue";

        /// <summary>
        /// form is null for a GET, the posted fields (username, password) for a POST.
        /// </summary>
        public static string Login(State state, NameValueCollection query, NameValueCollection form)
        {
            var product = query["productid"];
            var returnFunction = query["returnfunction"];
            if (returnFunction == null || !Regex.IsMatch(returnFunction, @"^[A-Za-z_][A-Za-z0-9_.]*$"))
                returnFunction = DefaultReturnFunction;

            if (string.IsNullOrEmpty(product))
                return Page("Sign on", "<p id=\"error\">No productid given.</p>");

            string token = null;
            string error = null;
            if (form != null)
            {
                token = state.SignOn(form["username"], form["password"], product);
                if (token == null)
                    error = "Wrong user name or password.";
            }
            else if (!string.IsNullOrEmpty(query["transferToken"]))
            {
                token = state.SignOnWithTransferToken(query["transferToken"], product);
            }

            if (token != null)
            {
                var value = "{'SignonToken':'" + token + "'}";
                return Page("Signed on",
                    "<p id=\"message\">Signed on.</p>" +
                    "<input type=\"hidden\" id=\"returnvalue\" value=\"" + E(value) + "\">" +
                    "<script>" + returnFunction + "(document.getElementById('returnvalue').value);</script>");
            }

            return Page("Sign on",
                "<h1>Sign on to " + E(product) + "</h1>" +
                (error != null ? "<p id=\"error\">" + E(error) + "</p>" : string.Empty) +
                "<form method=\"post\">" +
                "<p><label>User name <input type=\"text\" id=\"username\" name=\"username\"></label></p>" +
                "<p><label>Password <input type=\"password\" id=\"password\" name=\"password\"></label></p>" +
                "<p><button type=\"submit\">Sign on</button></p>" +
                "</form>");
        }

        /// <summary>
        /// GET asks to register the product for the account of the email; POST registers it with a
        /// new key and sends the browser on to returnto.
        /// </summary>
        public static string Registration(State state, NameValueCollection query, bool post)
        {
            var product = query["productid"];
            var email = query["email"];
            var returnTo = query["returnto"];
            var user = state.UserByEmail(email);
            if (string.IsNullOrEmpty(product) || user == null)
                return Page("Register", "<p id=\"error\">No account for " + E(email) + ".</p>");

            if (post)
            {
                var key = state.Register(user, product);
                var next = string.IsNullOrEmpty(returnTo) ? string.Empty : "<p><a href=\"" + E(returnTo) + "\">Continue</a></p>";
                return Page("Registered", "<p id=\"registered\">" + E(product) + " is registered for " + E(email) + " with key " + E(key) + ".</p>" + next);
            }

            return Page("Register",
                "<p id=\"message\">Register " + E(product) + " for " + E(email) + ".</p>" +
                "<form method=\"post\"><p><button type=\"submit\">Register</button></p></form>");
        }

        private static string Page(string title, string body)
        {
            return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + E(title) + "</title></head><body>" + body + "</body></html>";
        }

        private static string E(string text)
        {
            return WebUtility.HtmlEncode(text ?? string.Empty);
        }
    }
}
