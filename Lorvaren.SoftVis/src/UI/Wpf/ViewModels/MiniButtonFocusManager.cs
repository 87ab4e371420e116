namespace Lorvaren.SoftVis.UI.Wpf.ViewModels
{
    /// <summary>
    /// Keeps at most one shape focused: the focused shape shows its mini buttons even without the mouse over it
    /// (e.g. while its related-node selector or context menu is open, or after it was selected).
    /// </summary>
    public sealed class MiniButtonFocusManager
    {
        private DiagramShapeViewModelBase _focusedShape;

        public void Focus(DiagramShapeViewModelBase shape)
        {
            if (_focusedShape == shape)
                return;

            if (_focusedShape != null)
                _focusedShape.IsFocused = false;

            _focusedShape = shape;

            if (_focusedShape != null)
                _focusedShape.IsFocused = true;
        }

        /// <summary>
        /// Only the focused shape can give the focus up.
        /// </summary>
        public void Unfocus(DiagramShapeViewModelBase shape)
        {
            if (_focusedShape == shape)
                Focus(null);
        }
    }
}
