namespace MellaLor.ExtendedMapi.Pipelines
{
    /// <summary>The stage a pipeline segment belongs to, in the order the pipeline runs them.</summary>
    internal enum PipelineSegmentType
    {
        Initializer,
        Validator,
        Modifier,
        Updater,
        Outputter
    }
}
