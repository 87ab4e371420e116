using System.Collections.Generic;
using Lorvaren.SoftVis.Modeling.Definition;

namespace Lorvaren.SoftVis.Diagramming.Definition.ModelBased
{
    /// <summary>
    /// Tells which model nodes are related to a diagram node's model nodes but are not on the diagram.
    /// </summary>
    public interface IUndisplayedRelatedModelNodeProvider
    {
        /// <summary>
        /// The relationship types, seen from the diagram node, that its model nodes have in the model.
        /// </summary>
        IReadOnlyCollection<DirectedRelationshipType> GetRelationshipTypes(IDiagramState diagramState, DiagramNodeId diagramNodeId);

        IReadOnlyList<IModelNode> GetUndisplayedRelatedModelNodes(IDiagramState diagramState, DiagramNodeId diagramNodeId,
            DirectedRelationshipType directedRelationshipType);
    }
}
