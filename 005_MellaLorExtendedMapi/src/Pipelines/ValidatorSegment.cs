/*
 * A pipeline segment that reports itself as a validator, so the Pipeline constructor files it
 * among the validators.
 */
namespace MellaLor.ExtendedMapi.Pipelines
{
    class ValidatorSegment<TI, TC, TO> : PipelineSegment<TI, TC, TO>
        where TO : new()
    {
        public override PipelineSegmentType SegmentType
        {
            get
            {
                return PipelineSegmentType.Validator;
            }
        }
    }
}
