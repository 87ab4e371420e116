namespace Lorvaren.SoftVis.UI.Wpf.ViewModels
{
    /// <summary>
    /// A mini button that opens the list of the undisplayed nodes related to its node by one relationship type.
    /// </summary>
    public interface IRelatedNodeMiniPushButton : IMiniButton
    {
        RelatedNodeSelectorViewModel RelatedNodeSelector { get; }
    }
}
