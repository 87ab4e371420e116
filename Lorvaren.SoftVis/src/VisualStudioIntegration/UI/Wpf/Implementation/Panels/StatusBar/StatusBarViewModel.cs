using System;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Diagramming.Definition.ModelBased;
using Lorvaren.Util.UI.Wpf.Commands;
using Lorvaren.Util.UI.Wpf.ViewModels;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.Panels.StatusBar
{
    public sealed class StatusBarViewModel : ViewModelBase, IStatusBarViewModel
    {
        private string _leftStatusText;
        private string _rightStatusText;

        public StatusBarViewModel()
        {
            ClearModelCommand = new DelegateCommand(() => ClearModelRequested?.Invoke());
        }

        public event Action ClearModelRequested;

        public DelegateCommand ClearModelCommand { get; }

        public string LeftStatusText
        {
            get { return _leftStatusText; }
            set
            {
                if (_leftStatusText == value) return;
                _leftStatusText = value;
                OnPropertyChanged(nameof(LeftStatusText));
            }
        }

        public string RightStatusText
        {
            get { return _rightStatusText; }
            private set
            {
                if (_rightStatusText == value) return;
                _rightStatusText = value;
                OnPropertyChanged(nameof(RightStatusText));
            }
        }

        /// <summary>
        /// E.g. "Diagram: 3 nodes, 2 connectors. Model: 10 items." The model part shows only for a model-based diagram.
        /// </summary>
        public void UpdateFromDiagramState(IDiagramState diagramState)
        {
            var text = $"Diagram: {diagramState.NodeCount} nodes, {diagramState.ConnectorCount} connectors.";
            if (diagramState is IModelBasedDiagramState modelBasedDiagramState)
                text += $" Model: {modelBasedDiagramState.ModelState.NodeCount} items.";

            RightStatusText = text;
        }
    }
}
