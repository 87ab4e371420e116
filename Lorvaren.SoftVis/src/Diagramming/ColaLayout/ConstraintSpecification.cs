using Lorvaren.SoftVis.Diagramming.Definition;

namespace Lorvaren.SoftVis.Diagramming.Implementation.Layout.Cola
{
    /// <summary>
    /// Defines the distance between two nodes along an axis.
    /// </summary>
    /// <param name="Axis">The axis along which the separation is defined.</param>
    /// <param name="Node1Id">The node1's id.</param>
    /// <param name="Node2Id">The node2's id.</param>
    /// <param name="Separation">The separation between the two nodes.</param>
    public sealed record ConstraintSpecification(
        Axis Axis,
        DiagramNodeId Node1Id,
        DiagramNodeId Node2Id,
        double Separation
    );
}
