/*
 * Turns an XML stream into an object of type T in two steps: it runs the input through an XSLT
 * stylesheet named by an XMLSerializerTransform attribute on T, then hands the result to
 * XmlSerializer. Deserialize owns a MemoryStream that Transform fills through XMLTransformer. The
 * stream is rewound before it is read, because writing leaves its position at the end.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.Serialization;

namespace CyvaVio.Desktop.Agent
{
    public class XMLDeserializer : Deserializer
    {
        public override T Deserialize<T>(Stream data, string key, object helper)
        { 
            T res = default(T);

            Type type = typeof(T);
            XmlSerializer xmlSerializer = new XmlSerializer(type);

            using (var memoryStream = new MemoryStream())
            {
                Transform(type, data, memoryStream, key, helper);
                
                memoryStream.Seek(0, SeekOrigin.Begin);
                var tmpTxt = new StreamReader(memoryStream).ReadToEnd();
                memoryStream.Seek(0, SeekOrigin.Begin);
                res = ((T)xmlSerializer.Deserialize(memoryStream));
            }

            return res;
        }

        /// <summary>
        /// Chooses the attribute whose Key equals key, or the first attribute when key is null. A
        /// type with no such attributes leaves outstream untouched, and a key that matches none
        /// throws SerializationException.
        /// </summary>
        static void Transform(Type t, Stream s, Stream outstream, string key, object helper)
        {
            var attributes = t.GetCustomAttributes(typeof (XMLSerializerTransform), true);
            if(!attributes.Any())
            {
                return;
            }
            var attribute = attributes.Where(item => key == (item as XMLSerializerTransform).Key || key == null).FirstOrDefault() as XMLSerializerTransform;

            if (attribute == null)
            {
                throw new SerializationException(string.Format("Unable to Deserialize stream as a {0}", t.ToString()));
            }
            XMLTransformer.Transform(s, outstream, attribute.ResourceName, helper);
        }



    }
}
