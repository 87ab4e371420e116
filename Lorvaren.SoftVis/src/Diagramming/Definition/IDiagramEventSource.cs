namespace Lorvaren.SoftVis.Diagramming.Definition
{
    /// <summary>
    /// Marks a source of diagram events; the events themselves come through StateChanged.
    /// </summary>
    public interface IDiagramEventSource
    {
    }
}
