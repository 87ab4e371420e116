namespace Lorvaren.SoftVis.Diagramming.Persistence.V1;

/// <summary>
/// Data-transfer object for persisting a diagram node.
/// </summary>
public sealed record DiagramNodeDto(
    string Id,

    string? ParentId,

    string? Name,

    string? Stereotype,

    string? CreatedAtUtc,

    string? AbsoluteTopLeft,

    string? HeaderContentSize,

    string? PreferredHeaderSize,

    string? Tooltip,

    string? NodeTotalSize,

    string? ChildrenAreaTopLeft,

    string? ChildrenAreaSize,

    bool? IsPinned,

    RoslynDiagramNodeDescriptorDto? Payload);
