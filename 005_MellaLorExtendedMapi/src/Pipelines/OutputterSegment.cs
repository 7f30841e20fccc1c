/*
 * Marks a pipeline segment as the Outputter stage, adding nothing beyond that type.
 */
using MellaLor.Utilities;

namespace MellaLor.ExtendedMapi.Pipelines {
  internal class OutputterSegment<TI, TC, TO> : PipelineSegment<TI, TC, TO>
    where TO : new() {
    public override PipelineSegmentType SegmentType {
      get { return PipelineSegmentType.Outputter; }
    }
  }
}
