// Stands in for the diagram window's UI service (the WPF diagram tool view models), which cannot be created under Mono:
// after each change of the diagram it prints what the window would show: each node's name, stereotype, rectangle and
// pinned state, then the connectors. Viewport, selection and the panel commands are only remembered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.UI.Wpf;
using Lorvaren.SoftVis.UI.Wpf.ViewModels.Updaters;
using Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf;
using Lorvaren.Util.UI.Wpf.Commands;

namespace Lorvaren.SoftVis.VisualStudioHost
{
    internal sealed class ConsoleDiagramToolUiService : IDiagramToolUiService, IDiagramUiUpdater
    {
        private bool _areNodeDescriptionsVisible = true;

        public SolutionItemsAndPointDelegateCommand AddSolutionExplorerItemsToDiagram { get; set; }
        public DelegateCommand ClearModel { get; set; }
        public DelegateCommand LoadDiagramCommand { get; set; }
        public DelegateCommand<DiagramNodeId> UpdateDiagramNodeFromSource { get; set; }
        public event Action<bool> NodeDescriptionVisibilityChanged;
        public object DiagramToolControl => null;
        public double ExportedImageMargin => 10;
        public Dpi ImageExportDpi { get; set; } = new Dpi(96);

        /// <summary>
        /// A window of 800x600 around the origin; it does not scroll.
        /// </summary>
        public Rect2D ViewportRect { get; } = new Rect2D(-400, -300, 400, 300);

        public bool AreNodeDescriptionsVisible
        {
            get => _areNodeDescriptionsVisible;
            set
            {
                if (_areNodeDescriptionsVisible == value)
                    return;

                _areNodeDescriptionsVisible = value;
                NodeDescriptionVisibilityChanged?.Invoke(value);
            }
        }

        public void SelectNodes(IEnumerable<DiagramNodeId> diagramNodeIds, bool focusFirstNode = true)
            => Console.WriteLine($"[diagram] selected: {string.Join(", ", diagramNodeIds)}");

        public void FollowDiagramNodes(IReadOnlyCollection<DiagramNodeId> diagramNodeIds, IDiagramState diagramState)
            => Console.WriteLine($"[diagram] in view: {string.Join(", ", diagramNodeIds)}");

        public void ClearDiagramUi() => Console.WriteLine("[diagram] cleared");

        public Task InitializeAsync(IDiagramState diagramState, CancellationToken cancellationToken)
        {
            Print(diagramState);
            return Task.CompletedTask;
        }

        public void Update(DiagramEventBatch diagramEventBatch, CancellationToken cancellationToken) => Print(diagramEventBatch.NewState);

        private static void Print(IDiagramState diagramState)
        {
            Console.WriteLine($"[diagram] {diagramState.NodeCount} nodes, {diagramState.ConnectorCount} connectors");
            foreach (var node in diagramState.GetNodesInTopDownOrder())
                Console.WriteLine($"  #{node.Id} {node.Name} <<{node.Stereotype}>> {node.AbsoluteRect}{(node.IsPinned ? " pinned" : "")}");

            foreach (var connector in diagramState.Connectors.OrderBy(i => i.Id))
                Console.WriteLine($"  {diagramState.GetNode(connector.SourceId).Name} --{connector.Stereotype}--> {diagramState.GetNode(connector.TargetId).Name}");
        }
    }
}
