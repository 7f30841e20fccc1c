/*
 * Configuration element for one environment: a name that keys it within its collection and
 * defaults to "Dev", a product setting, and a nested collection of authority mappings read from a
 * "mappings" child.
 */
using System.Configuration;
using MellaLor.Utilities.Configuration.Collections;

namespace MellaLor.Utilities.Configuration.Elements
{
    /// <summary>
    /// Configuration element that represents a single environment
    /// </summary>
    public class EnvironmentElement : ConfigurationElement
    {
        [ConfigurationProperty("name", DefaultValue = "Dev", IsRequired = true, IsKey = true)]
        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        /// <summary>
        /// Held as text, so callers compare strings; when the attribute is absent it reads as
        /// "false".
        /// </summary>
        [ConfigurationProperty("product", DefaultValue = "false", IsRequired = false, IsKey = false)]
        public string Product
        {
            get { return (string)this["product"]; }
            set { this["product"] = value; }
        }

        [ConfigurationProperty("mappings", IsDefaultCollection = false)]
        public AuthorityCollection Mappings
        {
            get { return (AuthorityCollection)this["mappings"]; }
            set { this["mappings"] = value; }
        }
    }
}
