namespace Lorvaren.SoftVis.UI.Diagramming.UndoableActions
{
    /// <summary>
    /// Specifies the direction of an undoable operation.
    /// </summary>
    public enum OperationDirection
    {
        /// <summary>
        /// Tells which of Do or Undo an operation runs.
        /// </summary>
        Do,
        Undo
    }
}
