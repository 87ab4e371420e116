namespace Lorvaren.SoftVis.Diagramming.Persistence.V1;

using System.Collections.Generic;

/// <summary>
/// Root object model for a format v1 diagram state document.
/// </summary>
public sealed record DiagramStateDtoV1
{
    /// <summary>
    /// Null when the caller passes no version, because the constructor parameter defaults to null.
    /// </summary>
    public int? Version { get; }

    /// <summary>
    /// Record equality compares these collections by reference, so two documents with equal
    /// contents in different instances are not equal.
    /// </summary>
    public Dictionary<string, string> Properties { get; }

    public List<DiagramNodeDto> Nodes { get; }

    public List<DiagramConnectorDto> Connectors { get; }

    /// <param name="properties">Arbitrary diagram properties (e.g. "name", "savedAt-UTC").</param>
    /// <param name="nodes">All diagram nodes in the document.</param>
    /// <param name="connectors">All diagram connectors in the document.</param>
    /// <param name="version">Schema version of the document.</param>
    public DiagramStateDtoV1(
        Dictionary<string, string> properties,
        List<DiagramNodeDto> nodes,
        List<DiagramConnectorDto> connectors,
        int? version = default)
    {
        Version = version;
        Properties = properties;
        Nodes = nodes;
        Connectors = connectors;
    }
}
