using System.Collections.Immutable;
using System.Linq;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.Graphs;
using Lorvaren.SoftVis.Graphs.TypeConstrained;
using Lorvaren.Util;
using QuikGraph;
using Serilog;

namespace Lorvaren.SoftVis.Diagramming.Definition
{
    /// <summary>
    /// Mutable diagram state.
    /// </summary>
    public interface IDiagramStateBuilder : IDiagramState
    {
        /// <summary>
        /// Obtains an immutable snapshot of the diagram state.
        /// </summary>
        IDiagramState GetSnapshot();

        /// <summary>
        /// Adds a new node to the diagram.
        /// </summary>
        bool AddNode(IDiagramNode newNode);

        /// <summary>
        /// Updates the diagram hierarchy. Moves a child node under a new parent node.
        /// </summary>
        bool UpdateNodeParent(DiagramNodeId childNodeId, DiagramNodeId? newParentNodeId);

        /// <summary>
        /// Updates the name of a node.
        /// </summary>
        bool UpdateNodeName(DiagramNodeId nodeId, string newName);

        /// <summary>
        /// Updates the stereotype of a node.
        /// </summary>
        bool UpdateNodeStereotype(DiagramNodeId nodeId, string newStereotype);

        /// <summary>
        /// Updates the tooltip of a node.
        /// </summary>
        bool UpdateNodeTooltip(DiagramNodeId nodeId, string newTooltip);

        /// <summary>
        /// Updates the payload of a node.
        /// </summary>
        bool UpdateNodePayload(DiagramNodeId nodeId, object newPayload);

        /// <summary>
        /// Updates the size of a node by allocating newSize with a fixed top-left position.
        /// </summary>
        /// <returns>The new concurrency token that allows the caller to protect this node later, until the change is complete.</returns>
        bool ForcedUpdateNodeSizeWithFixedTopLeft(DiagramNodeId nodeId, Size2D newSize, out int concurrencyToken);

        /// <summary>
        /// Updates the size and absolute position of a node.
        /// Ensures that the node's current tag token matches the given concurrency token.
        /// </summary>
        bool GuardedUpdateNodeSizeWithFixedTopLeft(DiagramNodeId nodeId, Size2D newSize, int concurrencyToken);

        /// <summary>
        /// Updates the absolute position of a node.
        /// Allocates a tag token to the node to prevent others from making changes while processing this one.
        /// Allows the caller to pass a concurrency token to make sure that the node has not been changed in the meantime.
        /// </summary>
        /// <returns>The new concurrency token that allows the caller to protect this node later, until the change is complete.</returns>
        bool ForcedUpdateNodeAbsoluteTopLeft(DiagramNodeId nodeId, Point2D newTopLeft, out int concurrencyToken);

        /// <summary>
        /// Updates the absolute position of a node.
        /// Ensures that the node's current tag token matches the given concurrency token.
        /// </summary>
        bool GuardedUpdateNodeAbsoluteTopLeft(DiagramNodeId nodeId, Point2D newTopLeft, int concurrencyToken);

        /// <summary>
        /// Sets the preferred size of the node's header.
        /// </summary>
        bool UpdatePreferredHeaderSize(DiagramNodeId nodeId, Size2D newSize);

        /// <summary>
        /// Updates the top-left position of a node's children area.
        /// </summary>
        bool UpdateNodeChildrenAreaTopLeft(DiagramNodeId nodeId, Vector2D newChildrenAreaTopLeft);

        /// <summary>
        /// Updates the size of a node's children area.
        /// </summary>
        bool UpdateNodeChildrenAreaSize(DiagramNodeId nodeId, Size2D newChildrenAreaSize);

        /// <summary>
        /// Updates the size of a node's header area.
        /// </summary>
        bool UpdateNodeHeaderSize(DiagramNodeId nodeId, Size2D newHeaderSize);

        /// <summary>
        /// Updates the node's layout mode.
        /// </summary>
        bool UpdateNodeLayoutMode(DiagramNodeId nodeId, DiagramShapeLayoutMode newLayoutMode);

        /// <summary>
        /// Removes a node from the diagram. Also removes connectors that point to or from that node.
        /// </summary>
        bool RemoveNode(DiagramNodeId nodeId);

        /// <summary>
        /// Adds a new connector to the diagram.
        /// </summary>
        bool AddConnector(IDiagramConnector newConnector);

        /// <summary>
        /// Updates the route of a connector.
        /// </summary>
        bool UpdateConnectorRoute(DiagramConnectorId connectorId, Route newRoute);

        /// <summary>
        /// Updates the payload of a connector.
        /// </summary>
        bool UpdateConnectorPayload(DiagramConnectorId connectorId, object newPayload);

        /// <summary>
        /// Removes a connector from the diagram.
        /// </summary>
        bool RemoveConnector(DiagramConnectorId connectorId);

        /// <summary>
        /// Adds a new property or if it exists then updates it.
        /// </summary>
        bool AddOrUpdateProperty(string name, object value);

        /// <summary>
        /// Removes a property if it exists.
        /// </summary>
        bool RemoveProperty(string name);
    }
}
