/*
 * Configuration collection of AuthorityElement entries, read under the element name "authority"
 * and keyed by each element's Name string.
 */
using MellaLor.Utilities.Configuration.Elements;

namespace MellaLor.Utilities.Configuration.Collections {
    public class AuthorityCollection : ConfigurationElementCollection<string, AuthorityElement> {
        protected override string ElementName {
            get { return "authority"; }
        }

        protected override string GetElementKey(AuthorityElement element) {
            return element.Name;
        }
    }
}
