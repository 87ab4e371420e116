/*
 * Tests a layout mode with HasFlag, which is true when every bit of the flag is set, so a combined
 * mode matches each flag it includes.
 */
namespace Lorvaren.SoftVis.Diagramming.Definition
{
    public static class DiagramShapeLayoutModeExtensions
    {
        public static bool IsPinned(this DiagramShapeLayoutMode layoutMode) => layoutMode.HasFlag(DiagramShapeLayoutMode.Pinned);

        public static bool IsDragged(this DiagramShapeLayoutMode layoutMode) => layoutMode.HasFlag(DiagramShapeLayoutMode.Dragged);
    }
}
