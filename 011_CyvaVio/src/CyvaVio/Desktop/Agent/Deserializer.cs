/*
 * Base type for the deserializers that WebServiceCallResponse.GetResponse picks; subclasses
 * override Deserialize, and this base version returns default(T).
 */
using System.Collections.Concurrent;
using System.IO;
using System.Xml.Serialization;
using MellaLor.Utilities;

namespace CyvaVio.Desktop.Agent
{
    public class Deserializer
    {
        protected Deserializer()
        {
        }

        public virtual T Deserialize<T>(Stream data, string key, object helper) where T : new()
        {
            return default(T);
        }
    }
}
