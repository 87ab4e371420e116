/*
 * Holds one node member as an immutable record with init-only properties that are all nullable, so
 * any of them may be left unset. DiagramLeafNodeDtoV2 keeps a list of these.
 */
namespace Lorvaren.SoftVis.Diagramming.Persistence.V2
{
    /// <summary>
    /// Represents a diagram node member for persistence.
    /// </summary>
    public record DiagramNodeMemberDtoV2
    {
        public string? Name { get; init; }
        public string? Stereotype { get; init; }
        public string? FullName { get; init; }
        public string? Description { get; init; }
        public string? Symbol { get; init; }
        public string? Accessibility { get; init; }
        public bool? IsStatic { get; init; }
    }
}
