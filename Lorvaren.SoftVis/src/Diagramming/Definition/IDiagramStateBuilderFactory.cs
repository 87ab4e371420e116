namespace Lorvaren.SoftVis.Diagramming.Definition
{
    /// <summary>
    /// Creates mutable diagram states.
    /// </summary>
    public interface IDiagramStateBuilderFactory
    {
        /// <summary>
        /// Each call returns a new mutable state.
        /// </summary>
        IDiagramStateBuilder Create();
    }
}
