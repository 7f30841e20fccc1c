using System.Configuration;

namespace MellaLor.Utilities.Configuration
{
    /// <summary>
    /// A typed configuration collection: children are written as &lt;ElementName ... /&gt; and
    /// looked up by the key that GetElementKey gives for them.
    /// </summary>
    public abstract class ConfigurationElementCollection<TKey, TElement> : System.Configuration.ConfigurationElementCollection
        where TElement : ConfigurationElement, new()
    {
        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        protected abstract override string ElementName { get; }

        protected abstract TKey GetElementKey(TElement element);

        protected override ConfigurationElement CreateNewElement()
        {
            return new TElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return GetElementKey((TElement)element);
        }

        /// <summary>The element with this key, or null.</summary>
        public TElement this[TKey key]
        {
            get { return (TElement)BaseGet(key); }
        }

        public void Add(TElement element)
        {
            BaseAdd(element);
        }

        public void Remove(TKey key)
        {
            BaseRemove(key);
        }
    }
}
