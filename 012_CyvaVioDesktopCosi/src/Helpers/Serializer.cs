/*
 * Wraps DataContractJsonSerializer to write a request object as JSON bytes and read a response
 * type back from a stream or string. Each call builds a serializer for the generic type, whose
 * members need contract attributes to be included. Deserialize uses "as", so a result of another
 * type comes back as null.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace CyvaVio.DesktopCosi.Helpers
{
    static class Serializer
    {
        public static byte[] Serialize<TRequest>(TRequest request)
        {
            byte[] serializedResult;
            using (Stream stream = new MemoryStream())
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(TRequest));
                serializer.WriteObject(stream, request);
                // Writing leaves the position at the end; rewinding lets Read copy the JSON from
                // the start.
                stream.Position = 0;
                serializedResult = new byte[stream.Length];
                // A MemoryStream supplies all requested bytes in one Read, so the array holds the
                // whole JSON.
                stream.Read(serializedResult, 0, serializedResult.Length);
            }
            return serializedResult;
        }

        public static TResponse Deserialize<TResponse>(Stream response) where TResponse:class
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(TResponse));
            // The caller owns the stream; it is read but not disposed here.
            return serializer.ReadObject(response) as TResponse;
        }

        public static TResponse Deserialize<TResponse>(string jsonString) where TResponse : class
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(TResponse));
            // The string is encoded as UTF-8, so non-ASCII text decodes the same way
            // as it does from a UTF-8 stream.
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
            {
                return serializer.ReadObject(stream) as TResponse;
            }
        }
    }
}
