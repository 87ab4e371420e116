using System;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Diagramming.Definition.ModelBased;
using Lorvaren.SoftVis.Diagramming.Implementation;
using Lorvaren.SoftVis.Diagramming.Implementation.ModelBased;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.SoftVis.Modeling.Implementation;

namespace Lorvaren.SoftVis.Tests.Diagram
{
    /// <summary>
    /// A model-based diagram entity over a plain model; its shape factory makes 100x50 nodes at the
    /// given center and connectors with the relationship's stereotype.
    /// </summary>
    internal sealed class TestDiagram : IModelStateFactory, IModelBasedDiagramShapeFactory
    {
        public SequentialDiagramShapeIdGenerator IdGenerator { get; } = new SequentialDiagramShapeIdGenerator();
        public DiagramStateBuilderFactory BuilderFactory { get; }
        public ModelBasedDiagramEntity Entity { get; }
        public IModelState Model { get; private set; } = ModelState.Empty();

        public TestDiagram()
        {
            var diagramStateFactory = new ModelBasedDiagramStateFactory(this);
            BuilderFactory = new DiagramStateBuilderFactory(() => new ModelBasedDiagramStateBuilder(diagramStateFactory));
            Entity = new ModelBasedDiagramEntity((IModelBasedDiagramStateBuilder)BuilderFactory.Create(), this);
        }

        public ModelNodeId AddModelNode(string name)
        {
            var node = new ModelNode(ModelNodeId.Create(), name, "Class", name);
            Model = Model.AddNode(node);
            Entity.UpdateModel(Model);
            return node.Id;
        }

        public void AddModelRelationship(ModelNodeId source, ModelNodeId target)
        {
            Model = Model.AddRelationship(new ModelRelationship(ModelRelationshipId.Create(), source, target, "Inheritance"));
            Entity.UpdateModel(Model);
        }

        public DiagramNodeId AddToDiagram(ModelNodeId modelNodeId, double x = 0, double y = 0)
            => Entity.TryAddOrUpdateModelNode(modelNodeId, new Point2D(x, y)).Value.DiagramNodeId;

        IModelState IModelStateFactory.Create() => ModelState.Empty();

        public IDiagramNode CreateNode(IModelBasedDiagramState diagramState, ModelNodeId modelNodeId, Size2D? initialSize, Point2D? initialCenter)
        {
            var modelNode = diagramState.ModelState.GetNode(modelNodeId);
            var size = initialSize ?? new Size2D(100, 50);
            var topLeft = Rect2D.CreateFromCenterAndSize(initialCenter ?? new Point2D(0, 0), size).TopLeft;
            return new DiagramNode(IdGenerator.CreateDiagramNodeId(), modelNode.Name, modelNode.Stereotype, null, modelNode.Payload,
                DateTime.UtcNow, topLeft, size, new Size2D(100, 20), new Size2D(80, 20), new Vector2D(0, 20), new Size2D(100, 30),
                DiagramShapeLayoutMode.Automatic);
        }

        public IDiagramConnector CreateConnector(IModelBasedDiagramState diagramState, ModelRelationshipId relationshipId, IDiagramNode sourceNode, IDiagramNode targetNode)
            => new DiagramConnector(IdGenerator.CreateDiagramConnectorId(), sourceNode.Id, targetNode.Id,
                diagramState.ModelState.GetRelationship(relationshipId).Stereotype, null, default, null);
    }
}
