/*
 * Gives a two-way orientation, horizontal or vertical, for diagramming code.
 */
namespace Lorvaren.SoftVis.UI.Diagramming
{
    public enum Orientation
    {
        Horizontal,
        Vertical
    }
}
