using System;
using Lorvaren.SoftVis.Modeling.Definition;

namespace Lorvaren.SoftVis.Diagramming.Definition.ModelBased
{
    /// <summary>
    /// A diagram entity whose state is based on a model.
    /// </summary>
    public interface IModelBasedDiagramEntity : IDiagramEntity
    {
        /// <summary>
        /// Held by every state update; holding it makes a read of the state and the updates based
        /// on it one step.
        /// </summary>
        object StateUpdateLockObject { get; }

        new IModelBasedDiagramState CurrentState { get; }

        void UpdateModel(IModelState newModelState);
        void AddModelNodeToDiagramNode(DiagramNodeId diagramNodeId, ModelNodeId modelNodeId);
        void AddModelRelationshipToDiagramConnector(DiagramConnectorId connectorId, ModelRelationshipId relationshipId);

        /// <summary>
        /// Runs the updates of the action as one change: StateChanged is raised once, after the
        /// action, with all their events.
        /// </summary>
        void Mutate(Action<IModelBasedDiagramEntity> mutatorAction);
    }
}
