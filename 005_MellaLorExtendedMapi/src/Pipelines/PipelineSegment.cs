/*
 * Abstract pipeline step that declares the segment type through SegmentType.
 */
using System;

namespace MellaLor.ExtendedMapi.Pipelines
{
    internal abstract class PipelineSegment<TI,TC,TO> where TO : new()
    {
        /// <summary>
        /// Type of this segment
        /// </summary>
        public abstract PipelineSegmentType SegmentType { get; }

        /// <summary>
        /// Returns true without reading its inputs or changing outputObject.
        /// </summary>
        public bool Process(Pipeline<TI, TC, TO> pipeline,
                                            TI inputObject,
                                            TC contextObject,
                                            ref TO outputObject)
        {
            return true;
        }
    }
}
