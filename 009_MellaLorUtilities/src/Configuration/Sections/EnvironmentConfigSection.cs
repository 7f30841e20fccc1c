using System.Configuration;
using MellaLor.Utilities.Configuration.Elements;

namespace MellaLor.Utilities.Configuration.Sections
{
    /// <summary>
    /// The token store section: one "environment" element per sign-on environment, each holding
    /// one "record" per product.
    /// </summary>
    public class EnvironmentConfigSection : ConfigurationSection
    {
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public EnvironmentContainerCollection Items
        {
            get { return (EnvironmentContainerCollection)base[""]; }
        }
    }

    public class EnvironmentContainerConfigElement : ConfigurationElement
    {
        [ConfigurationProperty("name", DefaultValue = "", IsKey = true, IsRequired = true)]
        public string Environment
        {
            get { return (string)base["name"]; }
            set { base["name"] = value; }
        }

        [ConfigurationProperty("", IsDefaultCollection = true)]
        public EnvironmentRecordCollection Items
        {
            get { return (EnvironmentRecordCollection)base[""]; }
        }
    }

    public class EnvironmentContainerCollection : ConfigurationElementCollection<string, EnvironmentContainerConfigElement>
    {
        protected override string ElementName
        {
            get { return "environment"; }
        }

        protected override string GetElementKey(EnvironmentContainerConfigElement element)
        {
            return element.Environment;
        }
    }

    public class EnvironmentRecordCollection : ConfigurationElementCollection<string, EnvironmentRecordConfigElement>
    {
        protected override string ElementName
        {
            get { return "record"; }
        }

        protected override string GetElementKey(EnvironmentRecordConfigElement element)
        {
            return element.Product;
        }
    }
}
