/*
 * Records why the viewport changed: user input, following nodes, or any other reason.
 */
namespace Lorvaren.SoftVis.UI.Diagramming.Viewport
{
    public enum ViewportChangeReason
    {
        Other,
        UserInput,
        FollowingNodes
    }
}
