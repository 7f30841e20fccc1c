/*
 * Binds a configuration element keyed by a required name attribute that defaults to DEV, and
 * exposes its child environments as an EnvironmentCollection.
 */
using System.Configuration;
using MellaLor.Utilities.Configuration.Collections;

namespace MellaLor.Utilities.Configuration.Elements
{
    public class UserElement : ConfigurationElement
    {
        [ConfigurationProperty("name", DefaultValue = "DEV", IsKey = true, IsRequired = true)]
        public string Name
        {
            get
            {
                return (string)base["name"];
            }
            set
            {
                base["name"] = value;
            }
        }

        /// <summary>
        /// An empty property name with IsDefaultCollection lets child entries appear directly
        /// inside this element, with no wrapping collection tag.
        /// </summary>
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public EnvironmentCollection Sites
        {
            get
            {
                return (EnvironmentCollection)this[""];
            }
            set
            {
                this[""] = value;
            }
        }
    }
}
