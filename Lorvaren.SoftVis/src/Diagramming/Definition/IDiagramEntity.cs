/*
 * Defines a diagram held behind a single mutation surface. Callers change nodes, connectors,
 * layout and properties only through these methods, and read an immutable snapshot through
 * CurrentState. Changes are reported as DiagramEventBatch values through the inherited
 * state-change source. UiUpdaterBackgroundProcessor shows the usual pairing: it reads CurrentState
 * to initialize, then consumes the batches from StateChanged.
 */
using System;
using System.Collections.Generic;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.Util.Eventing;

namespace Lorvaren.SoftVis.Diagramming.Definition
{
    /// <summary>
    /// An entity that contains a diagram internally and is able to expose it's internal state without side-effects.
    /// When the contents gets updated it also reports the corresponding change events.
    /// </summary>
    public interface IDiagramEntity : IDiagramEventSource, IStateChangeEventSource<DiagramEventBatch>
    {
        /// <summary>
        /// The snapshot of the current state of the diagram.
        /// </summary>
        IDiagramState CurrentState { get; }

        /// <summary>
        /// With no parent id, no parent node is passed and the node is added without a parent.
        /// </summary>
        void AddNode(IDiagramNode newNode, DiagramNodeId? parentNodeId = null);
        void UpdateNodeParent(DiagramNodeId childNodeId, DiagramNodeId? newParentNodeId);
        void UpdateNodeName(DiagramNodeId nodeId, string newName);
        void UpdateNodeStereotype(DiagramNodeId nodeId, string newStereotype);
        void UpdateNodeTooltip(DiagramNodeId nodeId, string newTooltip);
        void UpdateNodePayload(DiagramNodeId nodeId, object newPayload);
        /// <summary>
        /// Position and size updates carry a DiagramNodeChangeReason, separating changes from user
        /// input, automatic layout, sizing and model changes.
        /// </summary>
        void UpdateNodeSizeWithFixedTopLeft(DiagramNodeId nodeId, Size2D newSize, DiagramNodeChangeReason changeReason);
        void UpdatePreferredHeaderSize(DiagramNodeId nodeId, Size2D newSize);
        void UpdateNodeAbsoluteTopLeft(DiagramNodeId nodeId, Point2D newAbsoluteTopLeft, DiagramNodeChangeReason changeReason);
        void UpdateNodeChildrenAreaTopLeft(DiagramNodeId nodeId, Vector2D newChildrenAreaTopLeft, DiagramNodeChangeReason changeReason);
        void UpdateNodeChildrenAreaSize(DiagramNodeId nodeId, Size2D newSize, DiagramNodeChangeReason changeReason);
        void UpdateNodePinState(DiagramNodeId nodeId, bool isPinned = true);
        /// <summary>
        /// Called without the flag, this pins the nodes, because isPinned defaults to true; pass
        /// false to unpin.
        /// </summary>
        void UpdateNodesPinState(IEnumerable<DiagramNodeId> nodeIds, bool isPinned = true);
        void ArrangeNodes(IEnumerable<DiagramNodeArrangement> nodeArrangements, DiagramNodeChangeReason changeReason);
        /// <summary>
        /// The drag methods take isFinished, defaulting to true. A caller that passes false signals
        /// that the drag is still in progress.
        /// </summary>
        void DragResizeNodesTo(IReadOnlyCollection<DiagramNodeArrangement> nodeArrangements, bool isFinished = true);
        void DragNodeTo(DiagramNodeId nodeId, Point2D newCenter, bool isFinished = true);
        void DragNodesTo(IReadOnlyCollection<DiagramNodeDragDescriptor> dragDescriptors, bool isFinished = true);
        void DragNodeBy(DiagramNodeId nodeId, Vector2D dragVector, bool isFinished = true);
        void DragNodesBy(IEnumerable<DiagramNodeId> nodeIds, Vector2D dragVector, bool isFinished = true);
        void RemoveNode(DiagramNodeId nodeId);
        void AddConnector(IDiagramConnector newConnector);
        void UpdateConnectorRoute(DiagramConnectorId connectorId, Route newRoute);
        void UpdateConnectorPayload(DiagramConnectorId connectorId, object newPayload);
        /// <summary>
        /// This overload takes a function of the current connector instead of a fixed payload
        /// value.
        /// </summary>
        void UpdateConnectorPayload(DiagramConnectorId connectorId, Func<IDiagramConnector, object> newPayloadFunc);
        void RemoveConnector(DiagramConnectorId connectorId);
        /// <summary>
        /// The default NodePositionAndGroupSize is the flag value 3, which is NodePosition (1)
        /// combined with GroupSize (2).
        /// </summary>
        void ApplyLayout(DiagramLayoutInfo layoutInfo, LayoutInfoComponent layoutInfoComponentsToApply = LayoutInfoComponent.NodePositionAndGroupSize);
        void WithProperty(string name, object value);
        void WithoutProperty(string name);
        void Clear();
        /// <summary>
        /// Takes a mutable state builder as the whole new content of the diagram.
        /// </summary>
        void Replace(IDiagramStateBuilder newState);
    }
}
