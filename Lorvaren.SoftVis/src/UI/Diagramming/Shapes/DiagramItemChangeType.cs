namespace Lorvaren.SoftVis.UI.Diagramming.Shapes
{
    /// <summary>
    /// Originates from <see cref="IDiagramShapeViewModel"/>.
    /// </summary>
    public enum DiagramItemChangeType
    {
        /// <summary>
        /// Addition is zero, so an unset value reads as Addition.
        /// </summary>
        Addition,
        Removal
    }
}
