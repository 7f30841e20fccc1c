/*
 * Runs a fixed sequence of typed segments over an input object and a context object to build an
 * output object. The constructor sorts each segment into one of five lists by its SegmentType,
 * keeping argument order within each list. Process then drains the lists group by group through
 * one shared queue: initializers, validators, modifiers, updaters and outputters. The output is
 * passed by ref, so any segment may replace it, and the current stage is recorded in _stage.
 */
using System.Collections.Generic;

namespace MellaLor.ExtendedMapi.Pipelines
{
    /// <summary>
    /// TO needs a parameterless constructor so that Process can create a fresh output object.
    /// </summary>
    class Pipeline<TI, TC, TO> where TO : new()
    {
        /// <summary>
        /// The members are declared in order, so a greater-than comparison tells whether a stage
        /// has already been passed.
        /// </summary>
        enum Stage
        {
            SettingUp,
            Initializing,
            Validating,
            Modifying,
            Updating,
            Outputting,
            Finished,
        }

        /// <summary>
        /// Starts at SettingUp, the default enum value, and is Finished after Process returns. Each
        /// call to Process moves it through the stages again.
        /// </summary>
        Stage _stage;

        readonly List<InitilizerSegment<TI, TC, TO>> _initilizers =
            new List<InitilizerSegment<TI, TC, TO>>();

        readonly List<ModifierSegment<TI, TC, TO>> _modifiers =
            new List<ModifierSegment<TI, TC, TO>>();

        readonly List<OutputterSegment<TI, TC, TO>> _outputters =
            new List<OutputterSegment<TI, TC, TO>>();

        readonly List<UpdaterSegment<TI, TC, TO>> _updater =
            new List<UpdaterSegment<TI, TC, TO>>();

        readonly List<ValidatorSegment<TI, TC, TO>> _validator =
            new List<ValidatorSegment<TI, TC, TO>>();

        /// <summary>
        /// A segment whose SegmentType matches no case is silently dropped.
        /// </summary>
        public Pipeline(params PipelineSegment<TI, TC, TO>[] segments)
        {
            foreach (var segment in segments)
            {
                switch (segment.SegmentType)
                {
                    case PipelineSegmentType.Initializer:
                        // Each guard rejects a segment whose stage is already behind _stage. While
                        // the constructor runs, _stage is SettingUp.
                        if (_stage > Stage.Initializing)
                        {
                            throw new PipelineStageException(
                                "Unable to add Initializer Segment.  Initializing has already started.");
                        }
                        // The cast uses as, so it relies on SegmentType agreeing with the
                        // segment's runtime class.
                        _initilizers.Add(segment
                            as InitilizerSegment<TI, TC, TO>);
                        break;
                    case PipelineSegmentType.Validator:
                        if (_stage > Stage.Validating)
                        {
                            throw new PipelineStageException(
                                "Unable to add Validator Segment.  Validating has already started.");
                        }
                        _validator.Add(segment as ValidatorSegment<TI, TC, TO>);
                        break;
                    case PipelineSegmentType.Modifier:
                        if (_stage > Stage.Modifying)
                        {
                            throw new PipelineStageException(
                                "Unable to add Modifier Segment.  Modifying has already started.");
                        }
                        _modifiers.Add(segment as ModifierSegment<TI, TC, TO>);
                        break;
                    case PipelineSegmentType.Updater:
                        if (_stage > Stage.Updating)
                        {
                            throw new PipelineStageException(
                                "Unable to add Updater Segment.  Updating has already started.");
                        }
                        _updater.Add(segment as UpdaterSegment<TI, TC, TO>);
                        break;
                    case PipelineSegmentType.Outputter:
                        if (_stage > Stage.Outputting)
                        {
                            throw new PipelineStageException(
                                "Unable to add Outputter Segment.  Outputting has already started.");
                        }
                        _outputters.Add(segment
                                        as OutputterSegment<TI, TC, TO>);
                        break;
                }
            }
        }

        public TO Process(TI inputObj, TC contextObj)
        {
            // For reference types default(TO) is null, so a new instance is built. For value types
            // the default value is used, which equals new TO().
            TO outputItem = default(TO) == null
                                ? new TO()
                                : default(TO);
            // One queue serves every group. ProcessQueue empties it before the next group is
            // enqueued, so groups never interleave.
            var queue = new Queue<PipelineSegment<TI, TC, TO>>();

            AddToQueue(_initilizers, ref queue);
            _stage = Stage.Initializing;
            ProcessQueue(ref outputItem, inputObj, contextObj, queue);

            
            AddToQueue(_validator, ref queue);
            _stage = Stage.Modifying;
            ProcessQueue(ref outputItem, inputObj, contextObj, queue);

            AddToQueue(_modifiers, ref queue);
            _stage = Stage.Validating;
            ProcessQueue(ref outputItem, inputObj, contextObj, queue);

            AddToQueue(_updater, ref queue);
            _stage = Stage.Updating;
            ProcessQueue(ref outputItem, inputObj, contextObj, queue);

            
            AddToQueue(_outputters, ref queue);
            _stage = Stage.Outputting;
            ProcessQueue(ref outputItem, inputObj, contextObj, queue);
            _stage = Stage.Finished;

            return outputItem;
        }

        void ProcessQueue(ref TO outputItem, TI inputObj, TC contextObj
                          , Queue<PipelineSegment<TI, TC, TO>> queue)
        {
            while (queue.Count > 0)
            {
                // Each segment receives the pipeline itself plus the same input and context, and
                // may reassign outputItem through ref.
                queue.Dequeue()
                    .Process(this, inputObj, contextObj, ref outputItem);
            }
        }

        void AddToQueue(
            IEnumerable<PipelineSegment<TI, TC, TO>> segments,
            ref Queue<PipelineSegment<TI, TC, TO>> queue)
        {
            // Segments keep their list order, which is the order in which they were passed to the
            // constructor.
            foreach (var segment in segments)
            {
                queue.Enqueue(segment);
            }
        }
    }
}
