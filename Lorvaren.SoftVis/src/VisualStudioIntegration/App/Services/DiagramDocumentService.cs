/*
 * Keeps diagram documents keyed by DiagramId, each paired with its own AsyncLock, and performs
 * reset, load and save under that lock, raising the matching event afterwards. Reset and load both
 * go through ReplaceDiagramStateAsync. It cancels monitored tasks, stops the document, swaps in
 * the new state, realigns the shape ID generator and clears the UI, restarting the document only
 * if it was running. Dirty tracking starts in Add: state changes set the flag for user-induced
 * events and clear it when the document is back in its initial state. Reset, load and save clear
 * the flag and record the file name. IsDirtyChanged fires only when the flag actually changes
 * value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;
using Lorvaren.SoftVis.App;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Diagramming.Definition.Events;
using Lorvaren.SoftVis.Diagramming.Definition.ModelBased;
using Lorvaren.SoftVis.Diagramming.Definition.Persistence;
using Lorvaren.SoftVis.UI;
using Lorvaren.SoftVis.VisualStudioIntegration.Diagramming;
using Lorvaren.Util;
using Lorvaren.Util.Eventing;
using Lorvaren.Util.Logging;
using Lorvaren.Util.TaskMonitoring;
using Lorvaren.Util.Threading;
using Serilog;
using Serilog.Events;

namespace Lorvaren.SoftVis.VisualStudioIntegration.App.Services
{
    /// <summary>
    /// Encapsulates the resetting, loading, saving logic of the diagram documents.
    /// </summary>
    public sealed class DiagramDocumentService : IDiagramDocumentService
    {
        private readonly IDiagramStateBuilderFactory _diagramStateBuilderFactory;
        private readonly IDiagramShapeIdGenerator _diagramShapeIdGenerator;
        private readonly IDiagramStateSerializer _diagramStateSerializer;
        private readonly ITaskMonitor _taskMonitor;
        private readonly IDictionary<DiagramId, DiagramDocument> _diagramDocuments;
        /// <summary>
        /// Kept in step with _diagramDocuments by Add and Remove. The public operations resolve the
        /// document through GetById first, so an unknown ID fails there before this indexer is
        /// reached.
        /// </summary>
        private readonly IDictionary<DiagramId, AsyncLock> _diagramDocumentLocks;

        public event Action<DiagramId, bool> IsDirtyChanged;
        public event Action<DiagramId> DiagramReset;
        public event Action<DiagramId, string> DiagramLoaded;
        public event Action<DiagramId, string> DiagramSaved;

        public DiagramDocumentService(
            IDiagramStateBuilderFactory diagramStateBuilderFactory,
            IDiagramShapeIdGenerator diagramShapeIdGenerator,
            IDiagramStateSerializer diagramStateSerializer,
            ITaskMonitor taskMonitor = null)
        {
            _diagramStateBuilderFactory = diagramStateBuilderFactory;
            _diagramShapeIdGenerator = diagramShapeIdGenerator;
            _diagramStateSerializer = diagramStateSerializer;
            _taskMonitor = taskMonitor;

            _diagramDocuments = new Dictionary<DiagramId, DiagramDocument>();
            _diagramDocumentLocks = new Dictionary<DiagramId, AsyncLock>();
        }

        public void Add(DiagramDocument diagramDocument)
        {
            var id = diagramDocument.Id;
            // Dictionary.Add throws on a duplicate ID before the lock entry is created, so the two
            // dictionaries do not diverge.
            _diagramDocuments.Add(id, diagramDocument);
            _diagramDocumentLocks.Add(id, new AsyncLock());

            // The handlers capture only the ID and look the document up again on each event. Once
            // Remove drops the ID, the lookup finds nothing and no dirty update is made.
            diagramDocument.Entity.StateChanged += diagramEventBatch => OnDiagramStateChanged(id, diagramEventBatch);
            diagramDocument.Ui.NodeDescriptionVisibilityChanged += _ => OnNodeDescriptionVisibilityChanged(id);
        }

        public void Remove(DiagramId diagramId)
        {
            _diagramDocuments.Remove(diagramId);
            _diagramDocumentLocks.Remove(diagramId);
        }

        public Maybe<DiagramDocument> TryGetById(DiagramId diagramId)
            => _diagramDocuments.TryGetValue(diagramId, out var result) ? result.ToMaybe() : Maybe<DiagramDocument>.Nothing;

        /// <summary>
        /// An unknown ID reports false instead of throwing.
        /// </summary>
        public bool IsDirty(DiagramId diagramId) => TryGetById(diagramId).Select(i => i.IsDirty).ToValueOrDefault(() => false);

        public async Task ResetDiagramAsync(DiagramId diagramId, CancellationToken cancellationToken = default)
        {
            var diagramDocument = GetById(diagramId);
            // One lock per document serializes reset, load and save for the same diagram, while
            // different diagrams do not block each other.
            var diagramDocumentLock = _diagramDocumentLocks[diagramId];
            using (var operation = OperationEx.Begin(LogEventLevel.Information, "Resetting diagram"))
            {
                using (await diagramDocumentLock.LockAsync(cancellationToken).ConfigureAwait(false))
                {
                    // A fresh builder receives only the node description visibility and the
                    // current model, so the diagram shapes are dropped while the model is kept.
                    var diagramState = CreateEmptyDiagramBasedOn(diagramDocument.Entity.CurrentState);
                    await ReplaceDiagramStateAsync(diagramDocument, diagramState, cancellationToken);

                    // A null file name leaves the reset document without an associated file.
                    ResetIsDirty(diagramDocument, null);
                    DiagramReset?.Invoke(diagramId);
                }

                // Reached only if nothing threw inside the lock block.
                operation.Complete();
            }
        }

        private IDiagramStateBuilder CreateEmptyDiagramBasedOn(IModelBasedDiagramState modelBasedDiagramState)
        {
            var modelBasedDiagramStateBuilder = _diagramStateBuilderFactory.Create().CastTo<IModelBasedDiagramStateBuilder>();
            modelBasedDiagramStateBuilder.AddOrUpdateProperty("AreNodeDescriptionsVisible",
                DiagramProperties.GetAreNodeDescriptionsVisible(modelBasedDiagramState));
            modelBasedDiagramStateBuilder.UpdateModel(modelBasedDiagramState.ModelState);
            return modelBasedDiagramStateBuilder;
        }

        public async Task LoadDiagramAsync(DiagramId diagramId, string path, CancellationToken cancellationToken = default)
        {
            var diagramDocument = GetById(diagramId);
            var diagramDocumentLock = _diagramDocumentLocks[diagramId];
            using (var operation = OperationEx.Begin(LogEventLevel.Information, $"Loading diagram: '{path}'"))
            {
                using (await diagramDocumentLock.LockAsync(cancellationToken).ConfigureAwait(false))
                {
                    // Deserializing before the replacement means a missing file (FileMode.Open) or
                    // a parse failure leaves the current state untouched.
                    var diagramState = LoadDiagramState(path);
                    await ReplaceDiagramStateAsync(diagramDocument, diagramState, cancellationToken);

                    ResetIsDirty(diagramDocument, path);
                    DiagramLoaded?.Invoke(diagramId, path);
                }

                operation.Complete();
            }
        }

        private IDiagramStateBuilder LoadDiagramState(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                return _diagramStateSerializer.Deserialize(stream);
            }
        }

        public async Task SaveDiagramAsync(DiagramId diagramId, string path, CancellationToken cancellationToken = default)
        {
            var diagramDocument = GetById(diagramId);
            var diagramDocumentLock = _diagramDocumentLocks[diagramId];
            using (var operation = OperationEx.Begin(LogEventLevel.Information, $"Saving diagram: '{path}'"))
            {
                using (await diagramDocumentLock.LockAsync(cancellationToken).ConfigureAwait(false))
                {
                    // The state is read while the lock is held, so a concurrent load or reset
                    // cannot swap it mid-save. FileMode.Create truncates an existing file.
                    await SaveDiagramStateAsync(diagramDocument.Entity.CurrentState, path, cancellationToken);
                    // The dirty flag and the file name are updated, and DiagramSaved is raised,
                    // only after the write and flush succeeded.
                    ResetIsDirty(diagramDocument, path);
                    DiagramSaved?.Invoke(diagramId, path);
                }

                operation.Complete();
            }
        }

        private async Task SaveDiagramStateAsync(IDiagramState diagramState, string path, CancellationToken cancellationToken)
        {
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                _diagramStateSerializer.Serialize(diagramState, stream);
                // Serialize itself is synchronous; only the flush observes the cancellation token.
                await stream.FlushAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task AwaitStopAllAsync(CancellationToken cancellationToken = default)
        {
            // Stops every registered document concurrently and completes only when all of them
            // have stopped.
            await Task.WhenAll(_diagramDocuments.Values.Select(i => i.StopAsync(cancellationToken))).ConfigureAwait(false);
        }

        private async Task ReplaceDiagramStateAsync(
            DiagramDocument diagramDocument, IDiagramStateBuilder newDiagramState, CancellationToken cancellationToken)
        {
            // Cancel expensive background operations like loading node symbols and node descriptions. Awaited, so that
            // those started for the new state are not cancelled with them.
            if (_taskMonitor != null)
                await _taskMonitor.CancelAllTasksAsync().ConfigureAwait(false);

            // Captured before StopAsync, because after stopping the state would no longer show
            // whether a restart is needed.
            var wasDiagramRunning = diagramDocument.State == ProcessingState.Running;

            try
            {
                await diagramDocument.StopAsync(cancellationToken).ConfigureAwait(false);
                diagramDocument.Entity.Replace(newDiagramState);

                // Without this, newly generated IDs could collide with IDs already present in the
                // replaced state.
                UpdateDiagramIdGeneratorToExcludeIds(newDiagramState);
                diagramDocument.Ui.ClearDiagramUi();
            }
            finally
            {
                // The restart is in finally, so a document that was running is started again even
                // when the replacement throws.
                if (wasDiagramRunning)
                    await diagramDocument.StartAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        private DiagramDocument GetById(DiagramId diagramId)
            => TryGetById(diagramId).ToValueOrThrow(() => new Exception($"Diagram document not found by ID {diagramId}"));

        private void OnDiagramStateChanged(DiagramId diagramId, DiagramEventBatch diagramEventBatch) =>
            TryGetById(diagramId).Match(diagramDocument =>
            {
                // Events with a reason other than UserInput never set the flag, but they can still
                // clear it by reaching the initial state.
                var isUserInducedDiagramChange = diagramEventBatch.Events.Any(IsUserInducedDiagramChangeEvent);

                // The initial-state check comes first, so a batch of user edits that undoes back
                // to the initial state clears the flag rather than setting it.
                if (diagramDocument.IsInInitialState)
                {
                    // Returning to the initial state will reset the IsDirty flag.
                    UpdateIsDirty(diagramDocument, false);
                }
                else
                {
                    // Any state change resulting from user interaction will set the IsDirty flag.
                    if (isUserInducedDiagramChange)
                        UpdateIsDirty(diagramDocument, true);
                }
            });

        /// <summary>
        /// Clears, adds and removals always count. Node changes count only when their reason is
        /// UserInput.
        /// </summary>
        private static bool IsUserInducedDiagramChangeEvent(DiagramEventBase @event)
        {
            // For example, a batch holding only a node change with a reason other than UserInput
            // returns false for every event and leaves the flag as it was.
            return (@event is DiagramClearedEvent) ||
                   (@event is DiagramNodeAddedEvent) ||
                   (@event is DiagramNodeRemovedEvent) ||
                   (@event is DiagramNodeChangedEventBase diagramNodeChangedEvent &&
                    diagramNodeChangedEvent.ChangeReason == DiagramNodeChangeReason.UserInput);
        }

        private void OnNodeDescriptionVisibilityChanged(DiagramId diagramId)
        {
            // The initial state is not checked here, so toggling visibility back and forth still
            // leaves the document dirty.
            TryGetById(diagramId).Match(diagramDocument =>
            {
                // Any state change resulting from user interaction will set the IsDirty flag.
                UpdateIsDirty(diagramDocument, true);
            });
        }

        private void ResetIsDirty(DiagramDocument diagramDocument, string filename)
        {
            // The file name is set before the flag update, so IsDirtyChanged handlers already see
            // the new name.
            diagramDocument.Filename = filename;
            UpdateIsDirty(diagramDocument, false);
        }

        private void UpdateIsDirty(DiagramDocument diagramDocument, bool isDirty)
        {
            // Skipping unchanged values keeps IsDirtyChanged from firing repeatedly for the same
            // flag.
            if (diagramDocument.IsDirty == isDirty)
                return;

            diagramDocument.IsDirty = isDirty;
            IsDirtyChanged?.Invoke(diagramDocument.Id, isDirty);
        }

        // After loading a diagram state, we need to update the node and connector ID generators so that later-added nodes and
        // connectors will get unique and non-conflicting IDs.
        private void UpdateDiagramIdGeneratorToExcludeIds(IDiagramState diagramState)
        {
            // For nodes with IDs 3, 7 and 5 the generator's last node ID becomes 7. An empty state
            // resets it to 0. Connectors are handled the same way.
            var maxDiagramNodeId = diagramState.Nodes.Any()
                ? diagramState.Nodes.Select(i => i.Id).Max(i => i)
                : new DiagramNodeId(0);

            var maxDiagramConnectorId = diagramState.Connectors.Any()
                ? diagramState.Connectors.Select(i => i.Id).Max(i => i)
                : new DiagramConnectorId(0);

            _diagramShapeIdGenerator.SetLastDiagramNodeId(maxDiagramNodeId);
            _diagramShapeIdGenerator.SetLastDiagramConnectorId(maxDiagramConnectorId);
        }
    }
}
