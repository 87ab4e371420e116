using System;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.Util.UI.Wpf.Commands;
using Lorvaren.Util.UI.Wpf.ViewModels;

namespace Lorvaren.SoftVis.UI.Wpf.ViewModels
{
    /// <summary>
    /// A mini button placed on its shape. <see cref="Type"/> is the key of its look and tooltip in the
    /// MiniButtonPanel view's maps.
    /// </summary>
    public abstract class MiniButtonViewModelBase : ViewModelBase, IMiniButton
    {
        public static readonly Size2D DefaultSize = new Size2D(16, 16);

        private readonly MiniButtonPlacement _placement;
        private Rect2D _actualRect;

        protected MiniButtonViewModelBase(string type, MiniButtonPlacement placement)
        {
            Type = type;
            _placement = placement;
            _actualRect = Rect2D.CreateFromCenterAndSize(placement.GetCenter(Size2D.Zero), DefaultSize);
            ClickCommand = new DelegateCommand(() => Clicked?.Invoke(this));
            DoubleClickCommand = new DelegateCommand(() => DoubleClicked?.Invoke(this));
        }

        public string Type { get; }
        public DelegateCommand ClickCommand { get; }
        public DelegateCommand DoubleClickCommand { get; }

        public event Action<MiniButtonViewModelBase> Clicked;
        public event Action<MiniButtonViewModelBase> DoubleClicked;

        public Rect2D ActualRect
        {
            get { return _actualRect; }
            private set
            {
                if (_actualRect == value) return;
                _actualRect = value;
                OnPropertyChanged(nameof(ActualRect));
            }
        }

        /// <summary>
        /// Places the button again on its shape's new size.
        /// </summary>
        public void UpdateShapeSize(Size2D shapeSize)
        {
            ActualRect = Rect2D.CreateFromCenterAndSize(_placement.GetCenter(shapeSize), DefaultSize);
        }
    }
}
