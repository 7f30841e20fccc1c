using MellaLor.Utilities.Configuration.Elements;

namespace MellaLor.Utilities.Configuration.Collections
{
    /// <summary>
    /// Environments of a user, written as "site" elements and keyed by name.
    /// </summary>
    public class EnvironmentCollection : ConfigurationElementCollection<string, EnvironmentElement>
    {
        protected override string ElementName
        {
            get { return "site"; }
        }

        protected override string GetElementKey(EnvironmentElement element)
        {
            return element.Name;
        }
    }
}
