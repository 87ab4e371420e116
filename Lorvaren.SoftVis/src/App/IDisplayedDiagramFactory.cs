using Lorvaren.SoftVis.VisualStudioIntegration.App;

namespace Lorvaren.SoftVis.App
{
    /// <summary>
    /// Creates a <see cref="DiagramDocument"/> instance.
    /// </summary>
    public interface IDisplayedDiagramFactory
    {
        /// <summary>
        /// When no id is given, the factory chooses the diagram id.
        /// </summary>
        DiagramDocument Create(DiagramId? specificDiagramId = null);
    }
}
