/*
 * Keeps a diagram's UI and its iterative layout in step with an entity that reports changes as
 * event batches. Each batch from the entity is queued twice. One copy is for a processor bound to
 * the UI thread dispatcher, the other for a layout processor. Each queue has its own lock. Each
 * processor squashes and drains only its own queue. The two processors meet at one auto-reset
 * event: the UI cycle sets it when it finds nothing to apply, and the layout cycle waits for it
 * before writing node positions back into the entity. Start and stop are serialized and track a
 * single ProcessingState.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Diagramming.Definition.Layout;
using Lorvaren.SoftVis.UI.Wpf.ViewModels.Updaters;
using Lorvaren.Util;
using Lorvaren.Util.Logging;
using Lorvaren.Util.Threading;
using Lorvaren.Util.UI.Wpf;
using Lorvaren.Util.UI.Wpf.Threading;
using Nito.AsyncEx;
using Serilog;
using Serilog.Events;

namespace Lorvaren.SoftVis.App
{
    /// <summary>
    /// Updates the UI from the state of a diagram entity. Uses 2 background processors to apply changes coming from the diagram entity and apply layout changes.
    /// </summary>
    public sealed class UiUpdaterBackgroundProcessor : IBackgroundProcessor
    {
        // UiUpdater background processor:
        // - UI update is done on the UI thread. Must not be blocked by anything.
        // - Accumulates diagram events and updates the UI with the squashed events.
        // - Updates the UI in an infinite loop:
        //   - When some diagram events come from the diagram entity, accumulates them.
        //   - The accumulated events are squashed, applied to the UI and then forgotten.
        //   - When there are no accumulated events, applying a layout is enabled.
        //
        // Layout background processor:
        // - Applies layout changes on a background thread. Must not be blocked by UI updates (separate thread).
        // - Accumulates diagram events and provides them to the layout engine when it runs.
        // - Runs the layout engine in an infinite loop:
        //   - The layout engine waits until it receives diagram events, then runs 1 iteration of a layout algorithm using those events, generates layout info and sends it back.
        //   - The layout waits until the UI updater has applied all accumulated diagram events.
        //   - Then the layout is applied to the diagram and the layout engine waits for a new set of diagram events.

        private readonly IDiagramEntity _diagramEntity;
        /// <summary>
        /// Receives the squashed batches on the UI processor's cycles; it is initialized from the
        /// entity's current state each time that processor initializes.
        /// </summary>
        private readonly IDiagramUiUpdater _diagramUiUpdater;
        /// <summary>
        /// Guards both the UI updater queue and its length property, so enqueue, squash and clear
        /// never interleave.
        /// </summary>
        private readonly object _uiUpdaterDiagramEventQueueLockObject = new object();
        private readonly Queue<DiagramEventBatch> _uiUpdaterDiagramEventQueue;
        private readonly UiThreadProcessor _uiUpdaterBackgroundProcessor;
        private readonly IIterativeLayoutAlgorithm _iterativeLayoutAlgorithm;
        /// <summary>
        /// Starts unset, so a computed layout cannot be applied until a UI cycle has found its
        /// queue empty. Being auto-reset, each successful wait consumes the signal, and repeated
        /// sets with no waiter collapse into one.
        /// </summary>
        private readonly AsyncAutoResetEvent _applyLayoutEnabledEvent = new AsyncAutoResetEvent(false);
        private readonly object _layoutEngineDiagramEventQueueLockObject = new object();
        private readonly Queue<DiagramEventBatch> _layoutEngineDiagramEventQueue;
        private readonly BackgroundProcessor _layoutIteratorBackgroundProcessor;
        /// <summary>
        /// AsyncLock rather than lock because StartAsync and StopAsync await the inner processors
        /// while holding it.
        /// </summary>
        private readonly AsyncLock _startStopLock = new AsyncLock();

        public ProcessingState State { get; private set; }

        public UiUpdaterBackgroundProcessor(
            IDiagramEntity diagramEntity,
            IDiagramUiUpdater diagramUiUpdater,
            IIterativeLayoutAlgorithm iterativeLayoutAlgorithm,
            IDispatcherProvider dispatcherProvider)
        {
            _diagramEntity = diagramEntity;
            _diagramUiUpdater = diagramUiUpdater;
            _uiUpdaterDiagramEventQueue = new Queue<DiagramEventBatch>();

            _iterativeLayoutAlgorithm = iterativeLayoutAlgorithm;
            _layoutEngineDiagramEventQueue = new Queue<DiagramEventBatch>();

            const string backgroundProcessorId = nameof(UiUpdaterBackgroundProcessor);
            _uiUpdaterBackgroundProcessor = new UiThreadProcessor($"{backgroundProcessorId}_{nameof(_uiUpdaterBackgroundProcessor)}",
                dispatcherProvider.GetUiThreadDispatcher(),
                ExecuteUiUpdateCycle,
                InitializeUiUpdaterAsync);

            _layoutIteratorBackgroundProcessor = new BackgroundProcessor($"{backgroundProcessorId}_{nameof(_layoutIteratorBackgroundProcessor)}",
                ExecuteLayoutCycleAsync, InitializeLayoutAsync);

            // Subscribing here means batches are queued even before StartAsync; the initializers
            // clear both queues when processing starts.
            _diagramEntity.StateChanged += OnEntityStateChanged;
        }

        public void Dispose()
        {
            // Unsubscribing first stops new batches reaching the queues while the processors shut
            // down. StopAsync is not awaited, so Dispose returns before they have stopped.
            _diagramEntity.StateChanged -= OnEntityStateChanged;
            StopAsync().FireAndForget();
        }

        public async Task StartAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            using (OperationEx.Time(LogEventLevel.Information, $"Starting {nameof(UiUpdaterBackgroundProcessor)}"))
            {
                using (await _startStopLock.LockAsync(cancellationToken).ConfigureAwait(false))
                {
                    // Starting twice is a no-op; any state other than Running or Stopped, such as
                    // Stopping, is rejected below.
                    if (State == ProcessingState.Running)
                    {
                        Log.Verbose($"{nameof(UiUpdaterBackgroundProcessor)} was already started.");
                        return;
                    }

                    if (State != ProcessingState.Stopped)
                        throw new InvalidOperationException($"Cannot start {nameof(UiUpdaterBackgroundProcessor)} in {State} state.");

                    // The UI processor is started before the layout processor, and State becomes
                    // Running only after both starts have completed.
                    await _uiUpdaterBackgroundProcessor.StartAsync(cancellationToken).ConfigureAwait(false);
                    await _layoutIteratorBackgroundProcessor.StartAsync(cancellationToken).ConfigureAwait(false);

                    State = ProcessingState.Running;
                }
            }
        }

        public async Task StopAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            using (var operation = OperationEx.Begin(LogEventLevel.Information, $"Stopping {nameof(UiUpdaterBackgroundProcessor)}"))
            {
                using (await _startStopLock.LockAsync(cancellationToken).ConfigureAwait(false))
                {
                    if (State == ProcessingState.Stopped)
                    {
                        Log.Verbose($"{nameof(UiUpdaterBackgroundProcessor)} was already stopped.");
                        return;
                    }

                    if (State != ProcessingState.Running)
                        throw new InvalidOperationException($"Cannot stop {nameof(UiUpdaterBackgroundProcessor)} in {State} state.");

                    // The Stopping state makes a concurrent StartAsync that gets the lock
                    // afterwards throw rather than restart half-stopped processors.
                    State = ProcessingState.Stopping;

                    try
                    {
                        // Both processors are stopped concurrently. The finally block returns
                        // State to Stopped even if a stop throws or is cancelled, but
                        // operation.Complete is then skipped.
                        await Task.WhenAll(
                            _uiUpdaterBackgroundProcessor.StopAsync(cancellationToken),
                            _layoutIteratorBackgroundProcessor.StopAsync(cancellationToken)).ConfigureAwait(false);
                    }
                    finally
                    {
                        State = ProcessingState.Stopped;
                    }

                    operation.Complete();
                }
            }
        }

        public async Task CycleAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Runs one UI cycle and then one layout cycle, in that order, without taking the
            // start/stop lock.
            await _uiUpdaterBackgroundProcessor.CycleAsync(cancellationToken).ConfigureAwait(false);
            await _layoutIteratorBackgroundProcessor.CycleAsync(cancellationToken).ConfigureAwait(false);
        }

        public void SeparateConnectedComponents()
        {
            _iterativeLayoutAlgorithm.SeparateConnectedComponents();
        }

        public void Untangle()
        {
            _iterativeLayoutAlgorithm.Untangle();
        }

        private double _layoutAlpha;

        public double LayoutAlpha
        {
            get { return _layoutAlpha; }
            set
            {
                // A value that the tolerance check treats as equal to the current one raises no
                // LayoutAlphaChanged, so tiny changes do not flood listeners.
                if (!_layoutAlpha.IsEqualWithTolerance(value))
                {
                    _layoutAlpha = value;
                    LayoutAlphaChanged?.Invoke(value);
                }
            }
        }

        public event Action<double> LayoutAlphaChanged;

        private int _layoutEngineDiagramEventQueueLength;

        public int LayoutEngineDiagramEventQueueLength
        {
            get { return _layoutEngineDiagramEventQueueLength; }
            set
            {
                // The event fires only on a real change. The setter is called inside the queue
                // lock, so handlers run on the enqueuing or draining thread while that lock is
                // held.
                if (_layoutEngineDiagramEventQueueLength != value)
                {
                    _layoutEngineDiagramEventQueueLength = value;
                    LayoutEngineQueueLengthChanged?.Invoke(value);
                }
            }
        }

        public event Action<int> LayoutEngineQueueLengthChanged;

        private int _uiUpdaterDiagramEventQueueLength;

        public int UiUpdaterDiagramEventQueueLength
        {
            get { return _uiUpdaterDiagramEventQueueLength; }
            set
            {
                if (_uiUpdaterDiagramEventQueueLength != value)
                {
                    _uiUpdaterDiagramEventQueueLength = value;
                    UiUpdaterQueueLengthChanged?.Invoke(value);
                }
            }
        }

        public event Action<int> UiUpdaterQueueLengthChanged;

        #region UI update

        private async Task InitializeUiUpdaterAsync(CancellationToken cancellationToken)
        {
            // Pending batches are dropped because the updater is then built from the entity's
            // current state snapshot instead.
            EmptyUiUpdaterDiagramEventQueue();
            await _diagramUiUpdater.InitializeAsync(_diagramEntity.CurrentState, cancellationToken).ConfigureAwait(false);
        }

        private Maybe<DiagramEventBatch> TryGetAccumulatedDiagramEventsForUiUpdater()
        {
            using (OperationEx.Time(LogEventLevel.Verbose, $"{nameof(TryGetAccumulatedDiagramEventsForUiUpdater)}"))
            {
                lock (_uiUpdaterDiagramEventQueueLockObject)
                {
                    // Squashing and clearing happen under one lock, so a batch enqueued by
                    // OnEntityStateChanged cannot land between them and be lost. For example,
                    // three queued batches become one squashed batch, and the length goes from 3
                    // to 0, raising UiUpdaterQueueLengthChanged(0).
                    var result = _uiUpdaterDiagramEventQueue.Squash();

                    _uiUpdaterDiagramEventQueue.Clear();
                    UiUpdaterDiagramEventQueueLength = 0;

                    return result;
                }
            }
        }

        /// <summary>
        /// Called when new diagram events arrive from the diagram entity.
        /// </summary>
        /// <returns>True if the cycle finished because no new diagram events have been derived from the entity state change.</returns>
        private bool ExecuteUiUpdateCycle(CancellationToken cancellationToken)
        {
            using (var operation = OperationEx.Begin(LogEventLevel.Verbose, $"{nameof(ExecuteUiUpdateCycle)}"))
            {
                var diagramEventBatchForUiUpdater = TryGetAccumulatedDiagramEventsForUiUpdater();

                // Layout is enabled only on a cycle that drained no batch. While batches keep
                // arriving, the layout cycle stays blocked in ApplyLayout and the UI never
                // receives positions computed against a state it has not yet shown.
                if (diagramEventBatchForUiUpdater.HasValue)
                    _diagramUiUpdater.Update(diagramEventBatchForUiUpdater.Value, cancellationToken);
                else
                    _applyLayoutEnabledEvent.Set();

                // Skipped if Update throws, so a failed cycle is not marked complete.
                operation.Complete();

                return !diagramEventBatchForUiUpdater.HasValue;
            }
        }

        #endregion

        #region Layout calculation

        private Task InitializeLayoutAsync(CancellationToken cancellationToken)
        {
            EmptyLayoutEngineDiagramEventQueue();
            // Resetting alpha to 0 raises LayoutAlphaChanged only if it held another value, which
            // is the case after a previous run.
            LayoutAlpha = 0;
            // The algorithm is seeded from the entity's current snapshot, which already contains
            // any batches just cleared from the layout queue.
            _iterativeLayoutAlgorithm.Initialize(_diagramEntity.CurrentState);
            return Task.CompletedTask;
        }

        private Maybe<DiagramEventBatch> TryGetAccumulatedDiagramEventsForLayoutEngine()
        {
            using (OperationEx.Time(LogEventLevel.Verbose, $"{nameof(TryGetAccumulatedDiagramEventsForLayoutEngine)}"))
            {
                lock (_layoutEngineDiagramEventQueueLockObject)
                {
                    var result = _layoutEngineDiagramEventQueue.Squash();

                    _layoutEngineDiagramEventQueue.Clear();
                    LayoutEngineDiagramEventQueueLength = 0;

                    return result;
                }
            }
        }

        /// <summary>
        /// Executes an iteration of the layout algorithm.
        /// </summary>
        private async Task ExecuteLayoutCycleAsync(CancellationToken cancellationToken)
        {
            using (var operation = OperationEx.Begin(LogEventLevel.Verbose, $"{nameof(ExecuteLayoutCycleAsync)}"))
            {
                cancellationToken.ThrowIfCancellationRequested();

                var diagramEventBatchForLayoutEngine = TryGetAccumulatedDiagramEventsForLayoutEngine();
                // The Maybe is passed even when it holds no batch, so the algorithm iterates on
                // every cycle. A result is applied only when the algorithm returns one.
                var layoutInfo = _iterativeLayoutAlgorithm.IterateLayout(diagramEventBatchForLayoutEngine, cancellationToken);
                // Alpha is read after the iteration, so listeners see the value produced by this
                // iteration.
                LayoutAlpha = _iterativeLayoutAlgorithm.Alpha;

                if (layoutInfo.HasValue)
                    await ApplyLayout(layoutInfo.Value, cancellationToken);

                operation.Complete();
            }
        }

        private async Task ApplyLayout(DiagramLayoutInfo layoutInfo, CancellationToken cancellationToken)
        {
            // Blocks this background cycle, not the UI thread, until the UI cycle signals an empty
            // queue. A cancelled token ends the wait with an exception.
            await _applyLayoutEnabledEvent.WaitAsync(cancellationToken);
            // Covers cancellation requested just as the signal arrived, so a stopping processor
            // does not write a layout.
            cancellationToken.ThrowIfCancellationRequested();
            // Only node positions and group sizes are taken from the layout info.
            _diagramEntity.ApplyLayout(layoutInfo, LayoutInfoComponent.NodePositionAndGroupSize);
        }

        #endregion

        #region Background processor threads functionality

        private void EmptyUiUpdaterDiagramEventQueue()
        {
            // Clearing and zeroing the length under the queue lock keeps the reported length equal
            // to the queue count.
            lock (_uiUpdaterDiagramEventQueueLockObject)
            {
                _uiUpdaterDiagramEventQueue.Clear();
                UiUpdaterDiagramEventQueueLength = 0;
            }
        }

        private void EmptyLayoutEngineDiagramEventQueue()
        {
            lock (_layoutEngineDiagramEventQueueLockObject)
            {
                _layoutEngineDiagramEventQueue.Clear();
                LayoutEngineDiagramEventQueueLength = 0;
            }
        }

        #endregion

        /// <summary>
        /// Runs on whatever thread raises StateChanged. The same batch instance goes into both
        /// queues.
        /// </summary>
        private void OnEntityStateChanged(DiagramEventBatch diagramEventBatch)
        {
            // Separate locks let the UI thread drain its queue while the layout side holds its own
            // lock, and the reverse. The reported length is the queue count after each enqueue.
            lock (_uiUpdaterDiagramEventQueueLockObject)
            {
                _uiUpdaterDiagramEventQueue.Enqueue(diagramEventBatch);
                UiUpdaterDiagramEventQueueLength = _uiUpdaterDiagramEventQueue.Count;
            }

            lock (_layoutEngineDiagramEventQueueLockObject)
            {
                _layoutEngineDiagramEventQueue.Enqueue(diagramEventBatch);
                LayoutEngineDiagramEventQueueLength = _layoutEngineDiagramEventQueue.Count;
            }
        }
    }
}
