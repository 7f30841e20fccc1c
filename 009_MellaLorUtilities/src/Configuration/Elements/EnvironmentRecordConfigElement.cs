using System.Configuration;

namespace MellaLor.Utilities.Configuration.Elements
{
    /// <summary>
    /// Represents environment records in the OpenMatterProviders configuration.
    /// </summary>
    public class EnvironmentRecordConfigElement : ConfigurationElement
    {
        // private constants are used to attach this instance to XML entities.
        private const string _productName = "product";
        /// <summary>
        /// The constant names and their XML attribute names differ: Key maps to "key", Token to
        /// "value" and ProductKey to "productkey".
        /// </summary>
        private const string _productKey = "key";
        private const string _tokenName = "value";
        private const string _uniqueProductKey = "productkey";

        /// <summary>
        /// Gets or sets the product a environment variable record is scoped to.
        /// </summary>
        [ConfigurationProperty(_productName, DefaultValue = "", IsKey = true, IsRequired = true)]
        public string Product
        {
            // The "as string" cast yields null rather than throwing if the stored value is not a
            // string; unset attributes fall back to the empty default.
            get { return base[_productName] as string; }
            set { base[_productName] = value; }
        }

        /// <summary>
        /// Gets or sets the token key name.
        /// </summary>
        [ConfigurationProperty(_productKey, DefaultValue = "", IsKey = false, IsRequired = false)]
        public string Key
        {
            get { return base[_productKey] as string; }
            set { base[_productKey] = value; }
        }

        /// <summary>
        /// Gets or sets the environment variable value.
        /// </summary>
        [ConfigurationProperty(_tokenName, DefaultValue = "", IsKey = false, IsRequired = false)]
        public string Token
        {
            get { return base[_tokenName] as string; }
            set { base[_tokenName] = value; }
        }

        /// <summary>
        /// Gets or sets an explicit product key.
        /// </summary>
        [ConfigurationProperty(_uniqueProductKey, DefaultValue = "", IsKey = false, IsRequired = false)]
        public string ProductKey
        {
            get { return base[_uniqueProductKey] as string; }
            set { base[_uniqueProductKey] = value; }
        }
    }
}
