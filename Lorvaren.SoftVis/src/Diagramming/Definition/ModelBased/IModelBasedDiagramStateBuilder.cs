using Lorvaren.SoftVis.Modeling.Definition;

namespace Lorvaren.SoftVis.Diagramming.Definition.ModelBased
{
    /// <summary>
    /// Mutable model-based diagram state.
    /// </summary>
    public interface IModelBasedDiagramStateBuilder : IDiagramStateBuilder, IModelBasedDiagramState
    {
        /// <summary>
        /// Sets the model; associations with model items that the new model lacks are dropped.
        /// </summary>
        bool UpdateModel(IModelState newModelState);

        /// <summary>
        /// Records that the diagram node shows the model node.
        /// </summary>
        bool AddModelNodeToDiagramNode(DiagramNodeId diagramNodeId, ModelNodeId modelNodeId);

        /// <summary>
        /// Records that the connector shows the model relationship.
        /// </summary>
        bool AddModelRelationshipToDiagramConnector(DiagramConnectorId connectorId, ModelRelationshipId relationshipId);
    }
}
