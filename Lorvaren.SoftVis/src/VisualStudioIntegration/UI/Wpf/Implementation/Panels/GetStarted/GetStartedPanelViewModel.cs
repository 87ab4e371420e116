/*
 * Holds whether the get-started panel is visible and which command loads a diagram; each setter
 * raises PropertyChanged only when the value really changes.
 */
using Lorvaren.Util.UI.Wpf.Commands;
using Lorvaren.Util.UI.Wpf.ViewModels;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.Panels.GetStarted
{
    /// <summary>
    /// Shown over an empty diagram: how to add items, and a button to load a diagram file.
    /// </summary>
    public sealed class GetStartedPanelViewModel : ViewModelBase
    {
        private bool _isVisible;
        private DelegateCommand _loadDiagramCommand;

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                // Returning early on an equal value keeps repeated sets from notifying bound
                // views.
                if (_isVisible == value) return;
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        public DelegateCommand LoadDiagramCommand
        {
            get { return _loadDiagramCommand; }
            set
            {
                // Equality here is by reference, so a new command instance always notifies.
                if (_loadDiagramCommand == value) return;
                _loadDiagramCommand = value;
                OnPropertyChanged(nameof(LoadDiagramCommand));
            }
        }
    }
}
