/*
 * Deserializer override that reads nothing and returns default(T) on every call.
 */
using System.IO;

namespace CyvaVio.Desktop.Agent
{
    public class JSONDeserializer: Deserializer 
    {

        public override T Deserialize<T>(Stream data, string key, object helper)
        {
            return default(T);
        }
    }
}
