using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.Util;

namespace Lorvaren.SoftVis.Diagramming.Definition.ModelBased
{
    /// <summary>
    /// A diagram entity that shows the nodes and relationships of its model on request.
    /// </summary>
    public interface IModelPresenterDiagramEntity : IModelBasedDiagramEntity
    {
        /// <summary>
        /// Shows the model node, and its relationships to nodes already shown. A randomized
        /// position keeps nodes added at the same center from covering each other; updating child
        /// nodes refreshes the nodes shown under the node as well.
        /// </summary>
        Maybe<DiagramNodeAddResult> TryAddOrUpdateModelNode(ModelNodeId modelNodeId, Point2D? initialNodeCenter = null,
            bool updateChildNodes = false, bool randomizePosition = false);

        Maybe<DiagramConnectorId> TryAddOrUpdateModelRelationship(ModelRelationshipId relationshipId);
    }
}
