namespace Lorvaren.SoftVis.Diagramming.Definition
{
    /// <summary>
    /// Provides uinique names to diagram elements.
    /// </summary>
    public interface IDiagramShapeIdGenerator
    {
        /// <summary>
        /// Each call returns a new id that continues from the last id set.
        /// </summary>
        DiagramNodeId CreateDiagramNodeId();
        DiagramConnectorId CreateDiagramConnectorId();
        /// <summary>
        /// Resets the sequence, for example after a state has been loaded with existing ids, so new
        /// ids do not collide with them.
        /// </summary>
        void SetLastDiagramNodeId(DiagramNodeId lastNodeId);
        void SetLastDiagramConnectorId(DiagramConnectorId lastConnectorId);
    }
}
