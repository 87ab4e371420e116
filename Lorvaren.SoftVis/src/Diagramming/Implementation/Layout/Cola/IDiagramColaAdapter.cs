using System.Threading;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.Util;

namespace Lorvaren.SoftVis.Diagramming.Implementation.Layout.Cola
{
    /// <summary>
    /// Builds a Cola layout description from diagram nodes, groups, links and constraints, and iterates it.
    /// </summary>
    public interface IDiagramColaAdapter
    {
        /// <summary>
        /// The alpha of the Cola layout; 0 when it is stopped or converged.
        /// </summary>
        double Alpha { get; }

        /// <summary>
        /// Adds a group node: a rect that contains its child nodes inside its margin and is never smaller than minSize.
        /// </summary>
        void AddGroup(DiagramNodeId nodeId, Rect2D rect, Margin margin, Size2D minSize, DiagramShapeLayoutMode layoutMode, int positionConcurrencyToken = 0, int sizeConcurrencyToken = 0, DiagramNodeId? parentNodeId = null);

        /// <summary>
        /// Adds a non-group node; a parent must already have been added as a group.
        /// </summary>
        void AddNode(DiagramNodeId nodeId, Rect2D rect, DiagramShapeLayoutMode layoutMode, int positionConcurrencyToken = 0, DiagramNodeId? parentNodeId = null);

        void RemoveGroup(DiagramNodeId nodeId);
        void RemoveNode(DiagramNodeId nodeId);

        /// <summary>
        /// Adds a link that pulls the two nodes (or groups) to the given distance, with the given weight.
        /// </summary>
        void AddLink(DiagramConnectorId connectorId, DiagramNodeId sourceNodeId, DiagramNodeId targetNodeId, double length, double weight = 1);
        void RemoveLink(DiagramConnectorId connectorId);

        /// <summary>
        /// Keeps the right node at least separation to the right of the left node (edge to edge).
        /// </summary>
        void AddXConstraint(ConstraintId constraintId, DiagramNodeId leftNodeId, DiagramNodeId rightNodeId, double separation);

        /// <summary>
        /// Keeps the bottom node at least separation below the top node (edge to edge).
        /// </summary>
        void AddYConstraint(ConstraintId constraintId, DiagramNodeId topNodeId, DiagramNodeId bottomNodeId, double separation);
        void RemoveConstraint(ConstraintId constraintId);

        /// <summary>
        /// A null parent makes the node a root node.
        /// </summary>
        void UpdateNodeParent(DiagramNodeId childNodeId, DiagramNodeId? newParentNodeId);

        /// <summary>
        /// Moves the node (or group) to the given top-left; the token is reported back with the node's layout.
        /// </summary>
        void UpdateNodeTopLeft(DiagramNodeId diagramNodeId, Point2D newTopLeft, int concurrencyToken);

        /// <summary>
        /// Resizes the node (or group) keeping its top-left; the token is reported back with the group's layout.
        /// </summary>
        void UpdateNodeSize(DiagramNodeId diagramNodeId, Size2D newSize, int concurrencyToken);
        void UpdateGroupMinSize(DiagramNodeId diagramNodeId, Size2D newMinSize);
        void UpdateGroupNodeMargin(DiagramNodeId diagramNodeId, Margin newMargin);
        void UpdateNodeLayoutMode(DiagramNodeId diagramNodeId, DiagramShapeLayoutMode layoutMode);

        void UpdateLinkLength(DiagramConnectorId connectorId, double length);

        /// <summary>
        /// The next iteration first lays out the connected components separately.
        /// </summary>
        void SeparateConnectedComponents();

        /// <summary>
        /// The next iteration first shakes the layout with random link lengths, to uncross links.
        /// </summary>
        void Untangle();

        /// <summary>
        /// Runs an iteration (restarting the layout if it changed). Returns no value when there is nothing to do.
        /// </summary>
        Maybe<DiagramLayoutInfo> Iterate(CancellationToken cancellationToken);

        /// <summary>
        /// Stops the layout and removes everything from it.
        /// </summary>
        void Reset();

        /// <summary>
        /// Stops the layout; it stays idle until the next change.
        /// </summary>
        void Stop();
    }
}
