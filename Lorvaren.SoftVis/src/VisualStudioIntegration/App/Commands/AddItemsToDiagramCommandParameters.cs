/*
 * Holds the inputs for adding model nodes to a diagram: the node IDs, an initial node center
 * point, whether the viewport follows (off by default), and an optional initiating diagram node.
 */
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.Modeling.Definition;
using System.Collections.Generic;

namespace Lorvaren.SoftVis.VisualStudioIntegration.App.Commands
{
    public record AddItemsToDiagramCommandParameters(
        IReadOnlyCollection<ModelNodeId> ModelNodeIds,
        Point2D InitialNodeCenter,
        bool FollowWithViewport = false,
        DiagramNodeId? InitiatorDiagramNodeId = null);
}
