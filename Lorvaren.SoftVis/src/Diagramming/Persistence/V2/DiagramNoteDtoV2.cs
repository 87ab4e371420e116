/*
 * Holds one note's persisted state as an immutable record. Id and ZIndex are plain ints that
 * default to 0 when not set, while the other values may be null.
 */
namespace Lorvaren.SoftVis.Diagramming.Persistence.V2
{
    /// <summary>
    /// Represents a diagram note for persistence.
    /// </summary>
    public record DiagramNoteDtoV2
    {
        public int Id { get; init; }
        public int ZIndex { get; init; }
        public string? Text { get; init; }
        public string? Position { get; init; }
        public string? Size { get; init; }
        public bool? IsPinned { get; init; }
        public string? CustomFillBrushKey { get; init; }
    }
}
