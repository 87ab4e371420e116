using System;
using System.Linq;
using System.Windows.Input;
using Lorvaren.SoftVis.Diagramming.Definition;

namespace Lorvaren.SoftVis.UI.Wpf.Commands
{
    /// <summary>
    /// Pins every node of the diagram, so the automatic layout leaves them where they are.
    /// </summary>
    public sealed class PinAllNodesUiCommand : ICommand
    {
        private readonly IDiagramEntity _diagramEntity;

        public PinAllNodesUiCommand(IDiagramEntity diagramEntity)
        {
            _diagramEntity = diagramEntity;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter)
        {
            _diagramEntity.UpdateNodesPinState(_diagramEntity.CurrentState.NodeIds.ToList(), isPinned: true);
        }
    }
}
