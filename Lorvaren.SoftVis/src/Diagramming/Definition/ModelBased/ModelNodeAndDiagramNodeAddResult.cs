using Lorvaren.SoftVis.Modeling.Definition;

namespace Lorvaren.SoftVis.Diagramming.Definition.ModelBased
{
    /// <summary>
    /// A model node with the diagram node that shows it, telling whether that was added just now.
    /// </summary>
    public sealed record ModelNodeAndDiagramNodeAddResult(ModelNodeId ModelNodeId, DiagramNodeId DiagramNodeId, bool IsDiagramNodeAddedNow)
    {
        public ModelNodeAndDiagramNodeAddResult(ModelNodeId modelNodeId, DiagramNodeAddResult diagramNodeAddResult)
            : this(modelNodeId, diagramNodeAddResult.DiagramNodeId, diagramNodeAddResult.IsAddedNow)
        {
        }
    }
}
