using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.UI.Wpf.ViewModels
{
    /// <summary>
    /// Opens the selector of the undisplayed nodes related to its node by one relationship type; a double click
    /// adds them all.
    /// </summary>
    public sealed class RelatedNodeMiniButtonViewModel : MiniButtonViewModelBase, IRelatedNodeMiniPushButton
    {
        public RelatedNodeMiniButtonViewModel(DirectedRelationshipType directedRelationshipType, MiniButtonPlacement placement)
            : base(directedRelationshipType.ToString(), placement)
        {
            DirectedRelationshipType = directedRelationshipType;
            RelatedNodeSelector = new RelatedNodeSelectorViewModel();
        }

        public DirectedRelationshipType DirectedRelationshipType { get; }
        public RelatedNodeSelectorViewModel RelatedNodeSelector { get; }
    }
}
