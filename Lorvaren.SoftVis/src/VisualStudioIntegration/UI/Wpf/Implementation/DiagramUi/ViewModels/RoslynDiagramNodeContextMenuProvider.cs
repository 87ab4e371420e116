/*
 * Builds the two-item context menu of a diagram node.
 */
using System;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.UI.Wpf.ContextMenus;
using Lorvaren.SoftVis.UI.Wpf.ViewModels;
using Lorvaren.Util.UI.Wpf.Commands;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.DiagramUi.ViewModels
{
    /// <summary>
    /// The menu of a node: update it from the source code, or remove it from the diagram.
    /// </summary>
    public sealed class RoslynDiagramNodeContextMenuProvider : IContextMenuProvider
    {
        private readonly Action<DiagramNodeId> _updateDiagramNodeFromSource;

        /// <summary>
        /// The action receives the node's id on each "Update from source" click. Every
        /// GetContextMenu call builds a new menu whose commands are bound to that one node UI.
        /// </summary>
        public RoslynDiagramNodeContextMenuProvider(Action<DiagramNodeId> updateDiagramNodeFromSource)
        {
            _updateDiagramNodeFromSource = updateDiagramNodeFromSource;
        }

        public IContextMenu GetContextMenu(IDiagramNodeUi diagramNodeUi)
        {
            return new ContextMenuViewModel(new[]
            {
                new ContextMenuItemViewModel("Update from source", new DelegateCommand(() => _updateDiagramNodeFromSource(diagramNodeUi.Id))),
                new ContextMenuItemViewModel("Remove from diagram", new DelegateCommand(diagramNodeUi.Remove))
            });
        }
    }
}
