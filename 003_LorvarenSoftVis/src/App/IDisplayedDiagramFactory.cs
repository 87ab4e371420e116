namespace Lorvaren.SoftVis.App
{
    /// <summary>
    /// Creates a <see cref="DisplayedDiagram"/> instance.
    /// </summary>
    public interface IDisplayedDiagramFactory
    {
        /// <summary>
        /// When no id is given, the factory chooses the diagram id.
        /// </summary>
        DisplayedDiagram Create(DiagramId? specificDiagramId = null);
    }
}
