using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.Modeling.Definition;

namespace Lorvaren.SoftVis.Diagramming.Definition.ModelBased
{
    /// <summary>
    /// Creates the diagram nodes and connectors that show model nodes and relationships.
    /// </summary>
    public interface IModelBasedDiagramShapeFactory
    {
        IDiagramNode CreateNode(IModelBasedDiagramState diagramState, ModelNodeId modelNodeId, Size2D? initialSize, Point2D? initialCenter);
        IDiagramConnector CreateConnector(IModelBasedDiagramState diagramState, ModelRelationshipId relationshipId, IDiagramNode sourceNode, IDiagramNode targetNode);
    }
}
