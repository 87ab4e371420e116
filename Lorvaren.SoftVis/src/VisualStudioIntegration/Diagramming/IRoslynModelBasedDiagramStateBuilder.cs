using Lorvaren.SoftVis.Diagramming.Definition.ModelBased;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Diagramming
{
    /// <summary>
    /// Mutable diagram state based on a Roslyn model; its snapshots keep the Roslyn lookups.
    /// </summary>
    public interface IRoslynModelBasedDiagramStateBuilder : IModelBasedDiagramStateBuilder, IRoslynModelBasedDiagramState
    {
    }
}
