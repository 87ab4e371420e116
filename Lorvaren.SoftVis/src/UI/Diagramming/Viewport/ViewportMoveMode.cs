/*
 * Tells how the viewport moves to a target: by centring on it or by containing it.
 */
namespace Lorvaren.SoftVis.UI.Diagramming.Viewport
{
    public enum ViewportMoveMode
    {
        Center,
        Contain
    }
}
