/*
 * Thrown when a response body's content type has no known deserializer.
 */
using System;

namespace MellaLor.QuickBooks
{
	public class DeserializationException : InvalidOperationException
	{
		public DeserializationException(string message)
			: base(message)
		{
		}
	}
}
