using Lorvaren.SoftVis.Diagramming.Persistence.V1;
using Lorvaren.Util;

namespace Lorvaren.SoftVis.Diagramming.Definition.ModelBased
{
    /// <summary>
    /// Reads the named diagram properties.
    /// </summary>
    public static class DiagramProperties
    {
        /// <summary>
        /// Null when the diagram has no such property.
        /// </summary>
        public static bool? GetAreNodeDescriptionsVisible(IModelBasedDiagramState diagramState)
            => diagramState.TryGetProperty<bool>(DiagramPropertyNames.AreNodeDescriptionsVisibleName).ToNullable();
    }
}
