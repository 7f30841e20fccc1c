/*
 * Maps a configuration element with a required "name" attribute, which is its key, and a required
 * "value" attribute, both stored through the base class indexer and defaulting to empty.
 */
using System.Configuration;

namespace MellaLor.Utilities.Configuration.Elements
{
  public class AuthorityElement : ConfigurationElement
  {
    /// <summary>
    /// Being the key, the name identifies this element when it sits in a configuration collection.
    /// </summary>
    [ConfigurationProperty("name", DefaultValue = "", IsKey = true, IsRequired = true)]
    public string Name
    {
      get
      {
        return (string) this["name"];
      }
      set
      {
        this["name"] = value;
      }
    }

    [ConfigurationProperty("value", DefaultValue = "", IsKey = false, IsRequired = true)]
    public string Value
    {
      get
      {
        return (string) this["value"];
      }
      set
      {
        this["value"] = value;
      }
    }
  }
}
