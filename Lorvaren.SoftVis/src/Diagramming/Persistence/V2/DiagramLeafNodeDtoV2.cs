/*
 * Holds the persisted state of one leaf node as an immutable record that implements
 * IDiagramNodeDtoV2. Its properties are init-only, so they can be set only during object
 * initialization. Most of its values are nullable so they can be left unset.
 */
using System.Collections.Generic;

namespace Lorvaren.SoftVis.Diagramming.Persistence.V2
{
    /// <summary>
    /// Leaf node parameters for persistence.
    /// </summary>
    public record DiagramLeafNodeDtoV2 : IDiagramNodeDtoV2
    {
        public int Id { get; init; }
        public int? ParentId { get; init; }
        public int ZIndex { get; init; }
        public string? Name { get; init; }
        public string? Stereotype { get; init; }
        public string? ToolTip { get; init; }
        public string? Position { get; init; }
        public string? Size { get; init; }
        public string? HeaderSize { get; init; }
        public string? MemberAreaSize { get; init; }
        public bool? IsPinned { get; init; }
        public string? CustomFillBrushKey { get; init; }
        /// <summary>
        /// Record equality compares this list, and Members below, by reference rather than by
        /// contents, so two copies with equal items in separate lists are not equal.
        /// </summary>
        public List<string> Symbols { get; init; }
        public string? FullName { get; init; }
        public string? Description { get; init; }
        public bool? IsDescriptionVisible { get; init; }
        public bool? IsAbstract { get; init; }
        public bool? IsStatic { get; init; }
        public string? Accessibility { get; init; }
        public string? Origin { get; init; }
        public bool? IsDisposable { get; init; }
        public List<DiagramNodeMemberDtoV2> Members { get; init; }
    }
}
