/*
 * A model-based diagram entity that keeps the base behavior and adds only the diagram-wide setting
 * for whether node descriptions are visible.
 */
using Lorvaren.SoftVis.Diagramming.Definition.ModelBased;
using Lorvaren.SoftVis.Diagramming.Implementation.ModelBased;
using Lorvaren.SoftVis.Diagramming.Persistence.V1;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Diagramming.Implementation
{
    /// <summary>
    /// A model-based diagram entity over a Roslyn model-based diagram state.
    /// </summary>
    public sealed class RoslynModelPresenterDiagramEntity : ModelBasedDiagramEntity, IRoslynModelPresenterDiagramEntity
    {
        /// <summary>
        /// The state builder must be the Roslyn kind, so the entity's states keep the Roslyn
        /// lookups. It is passed to the base entity together with the shape factory.
        /// </summary>
        public RoslynModelPresenterDiagramEntity(IRoslynModelBasedDiagramStateBuilder diagramStateBuilder,
            IModelBasedDiagramShapeFactory diagramShapeFactory)
            : base(diagramStateBuilder, diagramShapeFactory)
        {
        }

        /// <summary>
        /// Stores the flag as a diagram property under AreNodeDescriptionsVisibleName through the
        /// base's WithProperty.
        /// </summary>
        public void UpdateAreNodeDescriptionsVisible(bool areNodeDescriptionsVisible)
            => WithProperty(DiagramPropertyNames.AreNodeDescriptionsVisibleName, areNodeDescriptionsVisible);
    }
}
