using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Diagramming.Definition.ModelBased;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;
using Lorvaren.Util;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Diagramming
{
    /// <summary>
    /// A diagram state based on a Roslyn model, with lookups by Roslyn ids.
    /// </summary>
    public interface IRoslynModelBasedDiagramState : IModelBasedDiagramState
    {
        new IRoslynModelState ModelState { get; }

        Maybe<DiagramConnectorId> TryGetConnectorIdByRoslynRelationshipId(RoslynRelationshipId roslynRelationshipId);
    }
}
