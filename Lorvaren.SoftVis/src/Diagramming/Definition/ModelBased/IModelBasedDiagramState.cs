using System.Collections.Generic;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.Util;

namespace Lorvaren.SoftVis.Diagramming.Definition.ModelBased
{
    /// <summary>
    /// A diagram state whose nodes and connectors show the nodes and relationships of a model.
    /// </summary>
    public interface IModelBasedDiagramState : IDiagramState
    {
        IModelState ModelState { get; }

        /// <summary>
        /// True when the model node, or the relationship, is shown in the diagram.
        /// </summary>
        bool ContainsModelNode(ModelNodeId modelNodeId);
        bool ContainsRelationship(ModelRelationshipId relationshipId);

        IEnumerable<ModelNodeId> GetModelNodeIds(DiagramNodeId diagramNodeId);
        IEnumerable<ModelRelationshipId> GetModelRelationshipIds(DiagramConnectorId connectorId);
        Maybe<DiagramNodeId> TryGetDiagramNodeIdByModelNodeId(ModelNodeId modelNodeId);
        Maybe<DiagramConnectorId> TryGetConnectorIdByRelationshipId(ModelRelationshipId relationshipId);

        /// <summary>
        /// False when an end is not in the diagram or the connector would only repeat a path that
        /// the diagram already shows.
        /// </summary>
        bool CanBeAddedAsConnector(IModelRelationship relationship);
    }
}
