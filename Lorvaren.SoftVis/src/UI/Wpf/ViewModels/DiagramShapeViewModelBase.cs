using Lorvaren.SoftVis.Geometry;
using Lorvaren.Util.UI.Wpf.ViewModels;

namespace Lorvaren.SoftVis.UI.Wpf.ViewModels
{
    /// <summary>
    /// Base of the view models of diagram shapes (nodes and connectors). <see cref="Rect"/> is in diagram coordinates.
    /// </summary>
    public abstract class DiagramShapeViewModelBase : ViewModelBase, IDiagramShapeUi
    {
        private Rect2D _rect;
        private string _stereotype;
        private string _tooltip;
        private bool _isLinkedToModel;
        private bool _animateMovement;
        private bool _isSelected;
        private bool _isFocused;

        protected DiagramShapeViewModelBase(Rect2D rect, string stereotype, string tooltip, bool isLinkedToModel,
            bool animateMovement, IMiniButtonPanel miniButtonPanel)
        {
            _rect = rect;
            _stereotype = stereotype;
            _tooltip = tooltip;
            _isLinkedToModel = isLinkedToModel;
            _animateMovement = animateMovement;
            MiniButtonPanel = miniButtonPanel;
        }

        public IMiniButtonPanel MiniButtonPanel { get; }

        public Rect2D Rect
        {
            get { return _rect; }
            protected set
            {
                if (_rect == value) return;
                _rect = value;
                OnPropertyChanged(nameof(Rect));
            }
        }

        public string Stereotype
        {
            get { return _stereotype; }
            set
            {
                if (_stereotype == value) return;
                _stereotype = value;
                OnPropertyChanged(nameof(Stereotype));
            }
        }

        public string Tooltip
        {
            get { return _tooltip; }
            set
            {
                if (_tooltip == value) return;
                _tooltip = value;
                OnPropertyChanged(nameof(Tooltip));
            }
        }

        /// <summary>
        /// False when the model item behind the shape is gone from the source code.
        /// </summary>
        public virtual bool IsLinkedToModel
        {
            get { return _isLinkedToModel; }
            set
            {
                if (_isLinkedToModel == value) return;
                _isLinkedToModel = value;
                OnPropertyChanged(nameof(IsLinkedToModel));
            }
        }

        /// <summary>
        /// Read by the view when a size or position changes: true animates the change.
        /// </summary>
        public bool AnimateMovement
        {
            get { return _animateMovement; }
            set
            {
                if (_animateMovement == value) return;
                _animateMovement = value;
                OnPropertyChanged(nameof(AnimateMovement));
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// The focused shape shows its mini buttons even when the mouse is not over it.
        /// </summary>
        public bool IsFocused
        {
            get { return _isFocused; }
            set
            {
                if (_isFocused == value) return;
                _isFocused = value;
                OnPropertyChanged(nameof(IsFocused));
            }
        }

        /// <summary>
        /// AnimateMovement holds the requested flag while the rect changes, so bindings read it; it is restored afterwards.
        /// </summary>
        public virtual void UpdateTopLeft(Point2D newTopLeft, bool animateMovement = false)
        {
            UpdateRect(new Rect2D(newTopLeft, Rect.Size), animateMovement);
        }

        public virtual void UpdateSize(Size2D newSize, bool animateMovement = false)
        {
            UpdateRect(new Rect2D(Rect.TopLeft, newSize), animateMovement);
        }

        public abstract IDiagramShapeUi CloneForImageExport();

        private void UpdateRect(Rect2D newRect, bool animateMovement)
        {
            var originalAnimateMovement = AnimateMovement;
            AnimateMovement = animateMovement;

            if (!Rect.IsEqualWithTolerance(newRect))
                Rect = newRect;

            AnimateMovement = originalAnimateMovement;
        }
    }
}
