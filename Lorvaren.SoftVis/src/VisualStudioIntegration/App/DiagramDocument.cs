using System.Threading;
using System.Threading.Tasks;
using Lorvaren.SoftVis.App;
using Lorvaren.SoftVis.Diagramming.Definition.ModelBased;
using Lorvaren.SoftVis.Diagramming.Implementation.Layout.Cola;
using Lorvaren.SoftVis.UI.Wpf.ViewModels.Updaters;
using Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf;
using Lorvaren.Util.Threading;
using Lorvaren.Util.UI.Wpf;

namespace Lorvaren.SoftVis.VisualStudioIntegration.App
{
    /// <summary>
    /// A diagram as the user works on it: its entity, the window UI that shows it, the file it was
    /// loaded from or saved to, and whether it has unsaved changes. While started, the changes of
    /// the entity reach the window and the automatic layout, whose results come back to the entity.
    /// </summary>
    public sealed class DiagramDocument
    {
        private readonly UiUpdaterBackgroundProcessor _uiUpdaterBackgroundProcessor;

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

        public ProcessingState State => _uiUpdaterBackgroundProcessor.State;

        public DiagramDocument(DiagramId id, IModelBasedDiagramEntity entity, IDiagramToolUiService ui, IDiagramUiUpdater diagramUiUpdater,
            IDispatcherProvider dispatcherProvider)
        {
            Id = id;
            Entity = entity;
            Ui = ui;
            _uiUpdaterBackgroundProcessor = new UiUpdaterBackgroundProcessor(entity, diagramUiUpdater,
                new DiagramEventBasedColaLayoutDriver(new DiagramColaAdapter()), dispatcherProvider);
        }

        public IModelBasedDiagramState CurrentState => Entity.CurrentState;

        /// <summary>
        /// An empty diagram that belongs to no file, as a new or reset diagram is.
        /// </summary>
        public bool IsInInitialState => Filename == null && CurrentState.IsEmpty;

        /// <summary>
        /// The window and the layout are brought up to the current state first.
        /// </summary>
        public Task StartAsync(CancellationToken cancellationToken = default) => _uiUpdaterBackgroundProcessor.StartAsync(cancellationToken);

        public Task StopAsync(CancellationToken cancellationToken = default) => _uiUpdaterBackgroundProcessor.StopAsync(cancellationToken);
    }
}
