namespace Lorvaren.SoftVis.UI.Diagramming.UndoableActions
{
    /// <summary>
    /// Represents an undoable action (on a diagram).
    /// </summary>
    public interface IUndoableAction
    {
        /// <summary>
        /// Undo should reverse exactly what Do applied, so that the pair can be repeated.
        /// </summary>
        void Do();

        void Undo();
    }
}
