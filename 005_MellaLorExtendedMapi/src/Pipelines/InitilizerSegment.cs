/*
 * Pipeline segment that reports itself as the initializer type and inherits the base processing
 * unchanged.
 */
using System;
using MellaLor.Utilities;

namespace MellaLor.ExtendedMapi.Pipelines
{
    internal class InitilizerSegment<TI,TC,TO> : PipelineSegment<TI,TC,TO> where TO : new()
    {
        /// <summary>
        /// Type of this segment
        /// </summary>
        public override PipelineSegmentType SegmentType
        {
            get { return PipelineSegmentType.Initializer; }
        }
    }
}
