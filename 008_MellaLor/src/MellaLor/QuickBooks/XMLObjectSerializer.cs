/*
 * Implements ObjectSerializer for XML with XmlSerializer, adding an optional XSLT step chosen by
 * attributes on the target type. When serializing, the object is written to XML first and the
 * stylesheet then reshapes it. When deserializing, the incoming XML is reshaped first and then
 * read into T. The key chooses among several transform attributes, and the helper is passed to the
 * stylesheet as an extension object.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using MellaLor.QuickBooks.ADC;

namespace MellaLor.QuickBooks
{
	public class XMLObjectSerializer : ObjectSerializer
	{
		public override void Serialize<T>(T obj, String key, Object helper, out Stream result)
		{
			result = new MemoryStream();
			var type = typeof(T);
			var attributes = type.GetCustomAttributes(typeof(XMLSerializerTransform), true);
			if(attributes.Any())
			{
				// With a null key the first attribute wins; with a key, the first attribute whose
				// Key equals it wins. When nothing matches, First throws
				// InvalidOperationException.
				var attr = attributes.First(item => key == (item as XMLSerializerTransform).Key || key == null) as XMLSerializerTransform;
				if(attr == null)
					throw new SerializationException(string.Format("Unable to Serialize stream as a {0}", type.ToString()));
				using(var ms1 = new MemoryStream())
				{
					new XmlSerializer(type).Serialize(ms1, obj);
					ms1.Seek(0, SeekOrigin.Begin);
					// The buffer is rewound before the transform and the result is rewound after
					// it, so callers read the result from the start.
					XMLTransformer.Transform(ms1, result, attr.ResourceName, helper);
					result.Seek(0, SeekOrigin.Begin);
				}
			}
			else
			{
				new XmlSerializer(type).Serialize(result, obj);
				result.Seek(0, SeekOrigin.Begin);
			}
		}

		public override T Deserialize<T>(Stream data, String key, Object helper)
		{
			var type = typeof(T);
			var attributes = type.GetCustomAttributes(typeof(XMLDeserializerTransform), true);
			if (attributes.Any())
			{
				var attr = attributes.First(item => 
                {
                    var deserializerAttr = item as XMLDeserializerTransform;
                    // The type check skips attributes of other types; otherwise key matching works
                    // as in Serialize.
                    return deserializerAttr != null && (key == deserializerAttr.Key || key == null);
                }) as XMLDeserializerTransform;
				if (attr == null)
					throw new SerializationException(string.Format("Unable to Deserialize stream as a {0}", type.ToString()));
				using (var ms = new MemoryStream())
				{
					XMLTransformer.Transform(data, ms, attr.ResourceName, helper);
					ms.Seek(0, SeekOrigin.Begin);
					return (T)new XmlSerializer(type).Deserialize(ms);
				}
			}

			// Without a transform attribute, the stream is read as it is from its current
			// position.
			return (T)new XmlSerializer(type).Deserialize(data);
		}
	}
}
