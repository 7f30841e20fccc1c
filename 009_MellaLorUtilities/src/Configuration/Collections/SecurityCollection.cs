/*
 * Configuration collection of user entries, each written as a "user" element and keyed by its
 * Name, so lookups by user name go through GetElementKey.
 */
using System.Configuration;
using MellaLor.Utilities.Configuration.Elements;

namespace MellaLor.Utilities.Configuration.Collections
{
    /// <summary>
    /// Collection of users
    /// </summary>
    public class SecurityCollection : ConfigurationElementCollection<string, UserElement>
    {
        protected override string ElementName
        {
            get
            {
                return "user";
            }
        }

        protected override string GetElementKey(UserElement element)
        {
            return element.Name;
        }
    }
}
