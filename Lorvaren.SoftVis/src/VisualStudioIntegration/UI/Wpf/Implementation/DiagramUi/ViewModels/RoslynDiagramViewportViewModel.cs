/*
 * Extends the generic diagram viewport with one Roslyn-specific rule: before a node is removed,
 * its dependent child nodes are removed too. All other behavior comes unchanged from
 * DiagramViewportViewModel through the constructor's dependencies.
 */
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Diagramming.Definition.ModelBased;
using Lorvaren.SoftVis.UI;
using Lorvaren.SoftVis.UI.Diagramming.Viewport;
using Lorvaren.SoftVis.UI.Wpf.ContextMenus;
using Lorvaren.SoftVis.UI.Wpf.ViewModels;
using Lorvaren.Util;
using System.Linq;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.DiagramUi.ViewModels
{
    /// <summary>
    /// The generic viewport view model enhanced with Roslyn specific features.
    /// </summary>
    internal sealed class RoslynDiagramViewportViewModel : DiagramViewportViewModel
    {
        public RoslynDiagramViewportViewModel(IUndisplayedRelatedModelNodeProvider undisplayedRelatedModelNodeProvider,
            IRelatedNodeItemUiFactory relatedNodeItemUiFactory, IViewportViewModel viewport,
            MiniButtonFocusManager miniButtonFocusManager,
            IGroupDiagramNodeArranger groupDiagramNodeArranger, INonGroupDiagramNodeArranger nonGroupDiagramNodeArranger,
            IContextMenuProvider contextMenuProvider)
            : base(undisplayedRelatedModelNodeProvider, relatedNodeItemUiFactory,
                viewport, miniButtonFocusManager,
                groupDiagramNodeArranger, nonGroupDiagramNodeArranger, contextMenuProvider)
        {
        }

        protected override void OnRemoveDiagramNodeRequested(DiagramNodeId diagramNodeId)
        {
            // An unknown node id is ignored entirely, and the base removal is not called for it.
            var maybeNodeUi = TryGetNodeUi(diagramNodeId);
            if (!maybeNodeUi.HasValue)
                return;

            // Children marked as dependent are removed before their parent, while children that
            // are not dependent are left to the base removal.
            foreach (var dependentChild in maybeNodeUi.Value.Children.Where(i => i.IsDependentNode))
                dependentChild.Remove();

            base.OnRemoveDiagramNodeRequested(diagramNodeId);
        }
    }
}
