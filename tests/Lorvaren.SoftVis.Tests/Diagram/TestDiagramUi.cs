using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.UI.Wpf;
using Lorvaren.SoftVis.UI.Wpf.ViewModels.Updaters;
using Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf;
using Lorvaren.Util.UI.Wpf.Commands;

namespace Lorvaren.SoftVis.Tests.Diagram
{
    /// <summary>
    /// The diagram window's UI: keeps the last state it was shown.
    /// </summary>
    internal sealed class TestDiagramUi : IDiagramToolUiService, IDiagramUiUpdater
    {
        public IDiagramState ShownState { get; private set; }

        public Task InitializeAsync(IDiagramState diagramState, CancellationToken cancellationToken)
        {
            ShownState = diagramState;
            return Task.CompletedTask;
        }

        public void Update(DiagramEventBatch diagramEventBatch, CancellationToken cancellationToken) => ShownState = diagramEventBatch.NewState;
        public void ClearDiagramUi() => ShownState = null;

        public SolutionItemsAndPointDelegateCommand AddSolutionExplorerItemsToDiagram { get; set; }
        public DelegateCommand ClearModel { get; set; }
        public DelegateCommand LoadDiagramCommand { get; set; }
        public DelegateCommand<DiagramNodeId> UpdateDiagramNodeFromSource { get; set; }
        public event Action<bool> NodeDescriptionVisibilityChanged;
        public object DiagramToolControl => null;
        public double ExportedImageMargin => 0;
        public Dpi ImageExportDpi { get; set; }
        public bool AreNodeDescriptionsVisible { get; set; }
        public Rect2D ViewportRect => Rect2D.Undefined;
        public void SelectNodes(IEnumerable<DiagramNodeId> diagramNodeIds, bool focusFirstNode = true) { }
        public void FollowDiagramNodes(IReadOnlyCollection<DiagramNodeId> diagramNodeIds, IDiagramState diagramState) { }
    }
}
