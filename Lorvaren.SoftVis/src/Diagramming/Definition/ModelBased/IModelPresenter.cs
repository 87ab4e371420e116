using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.Util;

namespace Lorvaren.SoftVis.Diagramming.Definition.ModelBased
{
    /// <summary>
    /// Shows model nodes and relationships in a diagram.
    /// </summary>
    public interface IModelPresenter
    {
        /// <summary>
        /// No value when the model node cannot be shown.
        /// </summary>
        Maybe<DiagramNodeAddResult> TryAddOrUpdateModelNode(ModelNodeId modelNodeId, Size2D? initialSize = null, Point2D? initialCenter = null);

        /// <summary>
        /// No value when the relationship is not shown as a connector.
        /// </summary>
        Maybe<DiagramConnectorId> TryAddOrUpdateModelRelationship(ModelRelationshipId relationshipId);

        void UpdateDiagramNode(ModelNodeId modelNodeId);
    }
}
