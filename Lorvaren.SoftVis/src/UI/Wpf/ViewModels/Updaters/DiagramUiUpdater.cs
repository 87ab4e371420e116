/*
 * Keeps the viewport view model in step with diagram state, both for a full initial load and for
 * each event batch. Both paths end in Apply, which removes the shapes the state no longer has,
 * then adds or updates nodes and, after them, connectors. Two dictionaries remember the last
 * payload applied per node and connector; a changed payload rebuilds the node header or connector
 * extension. Clear empties these along with the viewport, so everything afterwards is added fresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Diagramming.Definition.Events;
using Lorvaren.Util;

namespace Lorvaren.SoftVis.UI.Wpf.ViewModels.Updaters
{
    /// <summary>
    /// Brings the viewport's nodes and connectors in step with the diagram state that each batch ends in: what is
    /// gone is removed, what is new is added (parents before children), the rest is updated. A node's header and a
    /// connector's UI extension are created anew when the payload changes.
    /// </summary>
    public sealed class DiagramUiUpdater : IDiagramUiUpdater
    {
        private readonly DiagramViewportViewModel _diagramViewportViewModel;
        private readonly IConnectorAppearanceResolver _connectorAppearanceResolver;
        private readonly Func<IDiagramNode, IDiagramNodeHeader> _createNodeHeader;
        private readonly Func<IDiagramConnector, IDiagramConnectorUiExtension> _createConnectorUiExtension;
        /// <summary>
        /// Each removal, add and update touches both these maps and the viewport, which keeps their
        /// ids matching.
        /// </summary>
        private readonly Dictionary<DiagramNodeId, object> _nodePayloads = new Dictionary<DiagramNodeId, object>();
        private readonly Dictionary<DiagramConnectorId, object> _connectorPayloads = new Dictionary<DiagramConnectorId, object>();

        public DiagramUiUpdater(
            DiagramViewportViewModel diagramViewportViewModel,
            IConnectorAppearanceResolver connectorAppearanceResolver,
            Func<IDiagramNode, IDiagramNodeHeader> createNodeHeader,
            Func<IDiagramConnector, IDiagramConnectorUiExtension> createConnectorUiExtension)
        {
            _diagramViewportViewModel = diagramViewportViewModel;
            _connectorAppearanceResolver = connectorAppearanceResolver;
            _createNodeHeader = createNodeHeader;
            _createConnectorUiExtension = createConnectorUiExtension;
        }

        /// <summary>
        /// Runs synchronously and returns an already completed task; a cancellation throws before
        /// any task is returned.
        /// </summary>
        public Task InitializeAsync(IDiagramState diagramState, CancellationToken cancellationToken)
        {
            Clear();
            Apply(diagramState, cancellationToken);
            return Task.CompletedTask;
        }

        public void Update(DiagramEventBatch diagramEventBatch, CancellationToken cancellationToken)
        {
            // A clear anywhere in the batch drops every shape first, so all nodes of the new state
            // are added rather than updated, even ones shown before.
            if (diagramEventBatch.Events.OfType<DiagramClearedEvent>().Any())
                Clear();

            Apply(diagramEventBatch.NewState, cancellationToken);
        }

        public void Clear()
        {
            _nodePayloads.Clear();
            _connectorPayloads.Clear();
            _diagramViewportViewModel.Clear();
        }

        private void Apply(IDiagramState diagramState, CancellationToken cancellationToken)
        {
            _diagramViewportViewModel.UpdateDiagramState(diagramState);

            foreach (var connectorId in _diagramViewportViewModel.ConnectorIds.Where(i => !diagramState.ContainsConnector(i)))
            {
                _connectorPayloads.Remove(connectorId);
                _diagramViewportViewModel.RemoveConnector(connectorId);
            }

            foreach (var nodeId in _diagramViewportViewModel.NodeIds.Where(i => !diagramState.ContainsNode(i)))
            {
                _nodePayloads.Remove(nodeId);
                _diagramViewportViewModel.RemoveNode(nodeId);
            }

            // Parents come before their children, so a child's parent is already in the viewport
            // when the child is added. Cancellation is checked per shape, so a cancelled pass can
            // leave the state partly applied.
            foreach (var diagramNode in diagramState.GetNodesInTopDownOrder())
            {
                cancellationToken.ThrowIfCancellationRequested();
                ApplyNode(diagramNode, diagramState.TryGetParentNodeId(diagramNode.Id).ToNullable());
            }

            foreach (var connector in diagramState.Connectors)
            {
                cancellationToken.ThrowIfCancellationRequested();
                ApplyConnector(connector);
            }
        }

        private void ApplyNode(IDiagramNode diagramNode, DiagramNodeId? parentNodeId)
        {
            // A node not seen before, including every node after a Clear, always gets a new
            // header.
            if (!_nodePayloads.TryGetValue(diagramNode.Id, out var payload))
            {
                _diagramViewportViewModel.AddNode(diagramNode, _createNodeHeader(diagramNode), parentNodeId);
            }
            else
            {
                // A header is made only when the payload differs from the last one applied; the
                // static Equals treats two null payloads as equal.
                var newHeader = Equals(payload, diagramNode.Payload) ? null : _createNodeHeader(diagramNode);
                _diagramViewportViewModel.UpdateNode(diagramNode, newHeader, parentNodeId);
            }

            // Recorded after the add or update, so the next batch compares against this payload.
            _nodePayloads[diagramNode.Id] = diagramNode.Payload;
        }

        private void ApplyConnector(IDiagramConnector connector)
        {
            var maybeConnectorViewModel = _diagramViewportViewModel.TryGetConnectorViewModel(connector.Id);
            if (!maybeConnectorViewModel.HasValue)
            {
                // The appearance comes from the stereotype only on first add; the update path
                // below changes only the route and the extension.
                _diagramViewportViewModel.AddConnector(new DiagramConnectorViewModel(connector.Id, connector.Route,
                    connector.Stereotype, connector.Tooltip, _connectorAppearanceResolver.GetAppearance(connector.Stereotype),
                    _createConnectorUiExtension(connector)));
            }
            else
            {
                var connectorViewModel = maybeConnectorViewModel.Value;
                connectorViewModel.UpdateRoute(connector.Route);

                // The indexer needs the id to be present, which holds because every connector
                // added here is recorded at the end.
                if (!Equals(_connectorPayloads[connector.Id], connector.Payload))
                    connectorViewModel.Extension = _createConnectorUiExtension(connector);
            }

            _connectorPayloads[connector.Id] = connector.Payload;
        }
    }
}
