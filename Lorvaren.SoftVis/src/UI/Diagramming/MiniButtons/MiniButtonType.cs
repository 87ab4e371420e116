/*
 * Identifies the kind of mini button drawn over a diagram shape.
 */
namespace Lorvaren.SoftVis.UI.Diagramming.MiniButtons
{
    public enum MiniButtonType
    {
        Close,
        Pin,
        Update,
        Members,
        ResizeGrip
    }
}
