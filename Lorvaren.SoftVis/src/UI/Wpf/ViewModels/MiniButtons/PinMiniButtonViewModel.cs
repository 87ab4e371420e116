/*
 * A pin toggle centred 28 units left of the shape's top-right corner. On a shape 200 wide, its
 * centre is at (172, 0), beside the close button at (190, 0).
 */
using System;
using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.UI.Wpf.ViewModels
{
    /// <summary>
    /// A toggle: checked while its node is pinned.
    /// </summary>
    public sealed class PinMiniButtonViewModel : MiniButtonViewModelBase
    {
        private bool _isChecked;

        public PinMiniButtonViewModel(bool isChecked)
            : base("Pin", new MiniButtonPlacement(1, 0, new Vector2D(-28, 0)))
        {
            // Set through the field, so the initial state raises no change event.
            _isChecked = isChecked;
        }

        public event Action<PinMiniButtonViewModel, bool> CheckedStateChanged;

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked == value) return;
                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
                CheckedStateChanged?.Invoke(this, value);
            }
        }
    }
}
