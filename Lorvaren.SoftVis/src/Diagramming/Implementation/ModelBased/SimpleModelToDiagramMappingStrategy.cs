using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Diagramming.Definition.ModelBased;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.Util;

namespace Lorvaren.SoftVis.Diagramming.Implementation.ModelBased
{
    /// <summary>
    /// Shows each model node as a root node of its own and each relationship as a connector.
    /// </summary>
    public sealed class SimpleModelToDiagramMappingStrategy : IModelToDiagramMappingStrategy
    {
        public ModelNodeRepresentation GetModelNodeRepresentation(IModelBasedDiagramState diagramState, ModelNodeId modelNodeId)
            => new ModelNodeRepresentation(diagramState.TryGetDiagramNodeIdByModelNodeId(modelNodeId), Maybe<DiagramNodeId>.Nothing);

        public RelationshipRepresentationBase GetRelationshipRepresentation(IModelBasedDiagramState diagramState, ModelRelationshipId relationshipId)
            => new ConnectorRepresentation(diagramState.TryGetConnectorIdByRelationshipId(relationshipId));
    }
}
