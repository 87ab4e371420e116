using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace Lorvaren.SoftVis.Diagramming.Persistence.V2
{
    /// <summary>
    /// Label DTO.
    /// </summary>
    public record DiagramLabelDtoV2
    {
        /// <summary>
        /// Gets the diagram label id.
        /// </summary>
        public int Id { get; init; }

        /// <summary>
        /// Gets the connector id.
        /// </summary>
        public int ConnectorId { get; init; }

        /// <summary>
        /// Gets the z-index value. Determines which label shows on top when multiple labels are overlapping.
        /// </summary>
        public int ZIndex { get; init; }

        /// <summary>
        /// Gets the label anchor.
        /// </summary>
        public string AnchorKind { get; init; }

        /// <summary>
        /// Gets the custom offset of the label.
        /// </summary>
        public string AnchorVector { get; init; }

        /// <summary>
        /// Gets the custom size of the label.
        /// </summary>
        public string Size { get; init; }

        /// <summary>
        /// Gets a value whether the label should be pinned (do not put on top of shapes when laying out the diagram).
        /// </summary>
        public bool? IsPinned { get; init; }

        /// <summary>
        /// Gets the label entries. A label can contain multiple entry lines.
        /// </summary>
        public List<LabelEntryDtoV2> Entries { get; init; }
    }
}
