/*
 * Deserializer override that leaves the stream unread and always returns default(T).
 */
using System.IO;


namespace CyvaVio.Desktop.Agent
{
    public class TextDeserializer : Deserializer
    {

        public override T Deserialize<T>(System.IO.Stream data, string key, object helper)
        {
            return default(T);
        }

       
    }
}
