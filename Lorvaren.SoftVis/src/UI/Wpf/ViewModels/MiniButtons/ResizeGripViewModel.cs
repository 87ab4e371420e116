using System;
using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.UI.Wpf.ViewModels
{
    /// <summary>
    /// Resizes its node by dragging its bottom right corner; a double click gives the node its default size back.
    /// </summary>
    public sealed class ResizeGripViewModel : MiniButtonViewModelBase
    {
        private bool _isAutoSized;

        public ResizeGripViewModel()
            : base("ResizeGrip", new MiniButtonPlacement(1, 1, new Vector2D(-4, -4)))
        {
        }

        public event Action<Vector2D, DragEventType> Dragged;

        /// <summary>
        /// True while the node has its default size, that is, until the user resizes it.
        /// </summary>
        public bool IsAutoSized
        {
            get { return _isAutoSized; }
            set
            {
                if (_isAutoSized == value) return;
                _isAutoSized = value;
                OnPropertyChanged(nameof(IsAutoSized));
            }
        }

        /// <summary>
        /// Called by the view's drag gesture. The vector is the change since the last call.
        /// </summary>
        public void Drag(Vector2D dragVector, DragEventType dragEventType)
        {
            if (dragEventType == DragEventType.Moving)
                IsAutoSized = false;

            Dragged?.Invoke(dragVector, dragEventType);
        }
    }
}
