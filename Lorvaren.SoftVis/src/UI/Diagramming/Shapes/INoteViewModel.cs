namespace Lorvaren.SoftVis.UI.Diagramming.Shapes
{
    /// <summary>
    /// Specifies a viewmodel of a diagram note.
    /// </summary>
    public interface INoteViewModel : IDiagramItemViewModel
    {
        /// <summary>
        /// The text to be displayed.
        /// </summary>
        string Text { get; }

        /// <summary>
        /// True if the note can be edited by the user.
        /// </summary>
        bool IsEditable { get; }
    }
}
