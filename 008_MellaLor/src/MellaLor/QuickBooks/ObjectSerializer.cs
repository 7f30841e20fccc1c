/*
 * Base class for body serializers: unless overridden, Serialize yields an empty MemoryStream and
 * Deserialize ignores its input and returns default(T).
 */
using System;
using System.IO;

namespace MellaLor.QuickBooks
{
	public class ObjectSerializer
	{
		protected ObjectSerializer()
		{
		}

		public virtual void Serialize<T>(T obj, String key, Object helper, out Stream stream)
		{
			stream = new MemoryStream();
		}

		public virtual T Deserialize<T>(Stream data, String key, Object helper) where T : new()
		{
			return default(T);
		}
	}
}
