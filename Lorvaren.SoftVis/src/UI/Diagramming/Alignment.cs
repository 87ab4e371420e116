/*
 * Lists alignments: left, centre and right horizontally, then top, centre and bottom vertically.
 */
namespace Lorvaren.SoftVis.UI.Diagramming
{
    public enum Alignment
    {
        Left,
        HorizontalCenter,
        Right,
        Top,
        VerticalCenter,
        Bottom
    }
}
