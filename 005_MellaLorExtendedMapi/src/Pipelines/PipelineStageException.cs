/*
 * Declares an internal exception type that adds no state of its own and forwards message, inner
 * exception or serialized data to Exception's constructors.
 */
using System;
using System.Runtime.Serialization;

#pragma warning disable 1591

namespace MellaLor.ExtendedMapi.Pipelines
{
	internal class PipelineStageException : Exception
	{
		public PipelineStageException()
		{
		}

		/// <summary>
		/// Rebuilds the exception from serialized data; only the base class fields are restored.
		/// </summary>
		public PipelineStageException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public PipelineStageException(string message)
			: base(message)
		{
		}

		public PipelineStageException(string message, Exception inner)
			: base(message, inner)
		{
		}
	}
}
