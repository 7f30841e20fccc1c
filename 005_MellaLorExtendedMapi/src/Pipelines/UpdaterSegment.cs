/*
 * Pipeline segment reporting the updater type and inheriting the base processing unchanged.
 */
using System;

namespace MellaLor.ExtendedMapi.Pipelines
{
    internal class UpdaterSegment<TI, TC, TO> : PipelineSegment<TI, TC, TO> where TO : new()
    {
        /// <summary>
        /// Type of this segment
        /// </summary>
        public override PipelineSegmentType SegmentType
        {
            get { return PipelineSegmentType.Updater; }
        }
    }
}
