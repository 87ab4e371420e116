using System.Threading;
using System.Threading.Tasks;
using Lorvaren.SoftVis.App;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Diagramming.Definition.ModelBased;
using Lorvaren.SoftVis.UI.Wpf.ViewModels.Updaters;
using Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf;
using Lorvaren.Util.Threading;

namespace Lorvaren.SoftVis.VisualStudioIntegration.App
{
    /// <summary>
    /// A diagram as the user works on it: its entity, the window UI that shows it, the file it was
    /// loaded from or saved to, and whether it has unsaved changes. While started, the changes of
    /// the entity reach the window.
    /// </summary>
    public sealed class DiagramDocument
    {
        private readonly IDiagramUiUpdater _diagramUiUpdater;

        public DiagramId Id { get; }
        public IModelBasedDiagramEntity Entity { get; }
        public IDiagramToolUiService Ui { get; }

        /// <summary>
        /// Set and cleared by the document service.
        /// </summary>
        public bool IsDirty { get; set; }

        /// <summary>
        /// Null while the diagram belongs to no file.
        /// </summary>
        public string Filename { get; set; }

        public ProcessingState State { get; private set; }

        public DiagramDocument(DiagramId id, IModelBasedDiagramEntity entity, IDiagramToolUiService ui, IDiagramUiUpdater diagramUiUpdater)
        {
            Id = id;
            Entity = entity;
            Ui = ui;
            _diagramUiUpdater = diagramUiUpdater;

            Entity.StateChanged += OnEntityStateChanged;
        }

        public IModelBasedDiagramState CurrentState => Entity.CurrentState;

        /// <summary>
        /// An empty diagram that belongs to no file, as a new or reset diagram is.
        /// </summary>
        public bool IsInInitialState => Filename == null && CurrentState.IsEmpty;

        /// <summary>
        /// The window is brought up to the current state first.
        /// </summary>
        public async Task StartAsync(CancellationToken cancellationToken = default)
        {
            if (State == ProcessingState.Running)
                return;

            await _diagramUiUpdater.InitializeAsync(CurrentState, cancellationToken).ConfigureAwait(false);
            State = ProcessingState.Running;
        }

        public Task StopAsync(CancellationToken cancellationToken = default)
        {
            State = ProcessingState.Stopped;
            return Task.CompletedTask;
        }

        private void OnEntityStateChanged(DiagramEventBatch diagramEventBatch)
        {
            if (State == ProcessingState.Running)
                _diagramUiUpdater.Update(diagramEventBatch, CancellationToken.None);
        }
    }
}
