using Lorvaren.SoftVis.Graphs.TypeConstrained;
using Lorvaren.SoftVis.Graphs.TypeConstrained.Implementation;

namespace Lorvaren.SoftVis.Modeling.Implementation
{
    /// <summary>
    /// Allows the model relationships that a constraint set allows between the stereotypes of their end nodes.
    /// </summary>
    public class GraphConstraintBasedModelConstraintProvider : IGraphConstraintProvider
    {
        private readonly GraphConstraintSet _graphConstraintSet;

        public GraphConstraintBasedModelConstraintProvider(GraphConstraintSet graphConstraintSet)
        {
            _graphConstraintSet = graphConstraintSet;
        }

        public bool IsEdgeAllowed(string edgeStereotype, string sourceVertexStereotype, string targetVertexStereotype)
            => _graphConstraintSet.IsEdgeAllowed(edgeStereotype, sourceVertexStereotype, targetVertexStereotype);
    }
}
