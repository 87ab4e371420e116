/*
 * Keeps a diagram node's header state as bindable properties. Each setter returns early when the
 * value is unchanged; otherwise it stores the value and raises PropertyChanged with the property's
 * name, so the view only refreshes on real changes. Padding is fixed at construction and raises no
 * notification. Derived classes supply CloneForImageExport, the copy used when the diagram is
 * rendered into an image.
 */
using Lorvaren.SoftVis.Geometry;
using Lorvaren.Util.UI.Wpf.ViewModels;

namespace Lorvaren.SoftVis.UI.Wpf.ViewModels
{
    /// <summary>
    /// The state that every node header shows: name, stereotype, padding and the pinned, busy and model-link marks.
    /// </summary>
    public abstract class DiagramNodeHeaderViewModelBase : ViewModelBase, IDiagramNodeHeader
    {
        private string _name;
        private string _stereotype;
        private bool _isDescriptionVisible;
        private bool _isBusy;
        private bool _isPinned;
        private bool _isLinkedToModel;

        /// <summary>
        /// The constructor writes the fields directly, so building a header raises no
        /// PropertyChanged events.
        /// </summary>
        protected DiagramNodeHeaderViewModelBase(string name, string stereotype, Margin padding,
            bool isDescriptionVisible, bool isBusy, bool isPinned, bool isLinkedToModel)
        {
            _name = name;
            _stereotype = stereotype;
            Padding = padding;
            _isDescriptionVisible = isDescriptionVisible;
            _isBusy = isBusy;
            _isPinned = isPinned;
            _isLinkedToModel = isLinkedToModel;
        }

        /// <summary>
        /// Read-only, so a different padding needs a new header object.
        /// </summary>
        public Margin Padding { get; }

        public string Name
        {
            get { return _name; }
            set
            {
                // String == compares ordinally, so assigning the same text raises no event, while
                // a change only in letter case does.
                if (_name == value) return;
                _name = value;
                OnPropertyChanged(nameof(Name));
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

        public bool IsDescriptionVisible
        {
            get { return _isDescriptionVisible; }
            set
            {
                if (_isDescriptionVisible == value) return;
                _isDescriptionVisible = value;
                OnPropertyChanged(nameof(IsDescriptionVisible));
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value) return;
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public bool IsPinned
        {
            get { return _isPinned; }
            set
            {
                if (_isPinned == value) return;
                _isPinned = value;
                OnPropertyChanged(nameof(IsPinned));
            }
        }

        public bool IsLinkedToModel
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
        /// Each derived class builds the header that an exported image shows in place of this one.
        /// </summary>
        public abstract IDiagramNodeHeader CloneForImageExport();
    }
}
