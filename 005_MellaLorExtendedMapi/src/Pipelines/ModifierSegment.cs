/*
 * A pipeline segment that adds only one thing to its base: it reports Modifier as its segment
 * type.
 */
namespace MellaLor.ExtendedMapi.Pipelines
{
    internal class ModifierSegment<TI, TC, TO> : PipelineSegment<TI, TC, TO> where TO : new()
    {
        public override PipelineSegmentType SegmentType
        {
            get
            {
                return PipelineSegmentType.Modifier;
            }
        }
    }
}
