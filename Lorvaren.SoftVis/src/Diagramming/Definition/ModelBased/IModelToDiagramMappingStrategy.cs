using Lorvaren.SoftVis.Modeling.Definition;

namespace Lorvaren.SoftVis.Diagramming.Definition.ModelBased
{
    /// <summary>
    /// Decides how model nodes and relationships appear in a diagram.
    /// </summary>
    public interface IModelToDiagramMappingStrategy
    {
        ModelNodeRepresentation GetModelNodeRepresentation(IModelBasedDiagramState diagramState, ModelNodeId modelNodeId);
        RelationshipRepresentationBase GetRelationshipRepresentation(IModelBasedDiagramState diagramState, ModelRelationshipId relationshipId);
    }
}
