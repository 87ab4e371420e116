using System;
using System.Linq;
using System.Windows.Input;
using Lorvaren.SoftVis.Diagramming.Definition;

namespace Lorvaren.SoftVis.UI.Wpf.Commands
{
    /// <summary>
    /// Unpins every node of the diagram, so the automatic layout moves them again.
    /// </summary>
    public sealed class UnpinAllNodesUiCommand : ICommand
    {
        private readonly IDiagramEntity _diagramEntity;

        public UnpinAllNodesUiCommand(IDiagramEntity diagramEntity)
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
            _diagramEntity.UpdateNodesPinState(_diagramEntity.CurrentState.NodeIds.ToList(), isPinned: false);
        }
    }
}
