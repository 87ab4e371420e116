using Lorvaren.SoftVis.Diagramming.Definition;

namespace Lorvaren.SoftVis.Diagramming.Implementation
{
    /// <summary>
    /// Creates the empty state that a diagram state builder starts from.
    /// </summary>
    public interface IDiagramStateFactory
    {
        IDiagramState CreateEmpty();
    }
}
