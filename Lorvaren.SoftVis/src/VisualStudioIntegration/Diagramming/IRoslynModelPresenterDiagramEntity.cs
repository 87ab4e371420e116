using Lorvaren.SoftVis.Diagramming.Definition.ModelBased;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Diagramming
{
    /// <summary>
    /// A diagram entity that shows the symbols and relationships of a Roslyn model.
    /// </summary>
    public interface IRoslynModelPresenterDiagramEntity : IModelPresenterDiagramEntity
    {
        /// <summary>
        /// Records the diagram-wide setting; node payloads are updated one by one.
        /// </summary>
        void UpdateAreNodeDescriptionsVisible(bool areNodeDescriptionsVisible);
    }
}
