using System;
using System.Collections.Generic;
using Lorvaren.Util.UI.Wpf.Commands;
using Lorvaren.Util.UI.Wpf.ViewModels;

namespace Lorvaren.SoftVis.UI.Wpf.ViewModels
{
    /// <summary>
    /// The popup list of a related-node mini button. Picking an item asks for it to be added and closes the list.
    /// </summary>
    public sealed class RelatedNodeSelectorViewModel : ViewModelBase
    {
        private IReadOnlyList<IRelatedNodeItemUi> _items;
        private bool _isOpen;

        public RelatedNodeSelectorViewModel()
        {
            _items = Array.Empty<IRelatedNodeItemUi>();
            SelectItemCommand = new DelegateCommand<IRelatedNodeItemUi>(OnItemSelected);
        }

        public DelegateCommand<IRelatedNodeItemUi> SelectItemCommand { get; }

        public event Action<IRelatedNodeItemUi> ItemSelected;
        public event Action<bool> IsOpenChanged;

        public IReadOnlyList<IRelatedNodeItemUi> Items
        {
            get { return _items; }
            private set
            {
                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        /// <summary>
        /// Two-way bound to the popup, so the view closes it too (e.g. on a click elsewhere).
        /// </summary>
        public bool IsOpen
        {
            get { return _isOpen; }
            set
            {
                if (_isOpen == value) return;
                _isOpen = value;
                OnPropertyChanged(nameof(IsOpen));
                IsOpenChanged?.Invoke(value);
            }
        }

        public void Open(IReadOnlyList<IRelatedNodeItemUi> items)
        {
            Items = items;
            IsOpen = true;
        }

        private void OnItemSelected(IRelatedNodeItemUi item)
        {
            IsOpen = false;
            if (item != null)
                ItemSelected?.Invoke(item);
        }
    }
}
