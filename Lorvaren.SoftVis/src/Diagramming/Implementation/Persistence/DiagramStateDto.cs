using System.Collections.Generic;

namespace Lorvaren.SoftVis.Diagramming.Implementation.Persistence
{
    /// <summary>
    /// An object for diagram serialization.
    /// </summary>
    /// <typeparam name="TNodePayloadDto">Node payload type.</typeparam>
    /// <typeparam name="TConnectorPayloadDto">Connector payload type.</typeparam>
    public sealed record DiagramStateDto<TNodePayloadDto, TConnectorPayloadDto>
    {
        /// <summary>
        /// Version.
        /// </summary>
        public int? Version { get; }

        /// <summary>
        /// Properties.
        /// </summary>
        public IDictionary<string, string> Properties { get; }

        /// <summary>
        /// Nodes.
        /// </summary>
        public IReadOnlyCollection<DiagramNodeDto<TNodePayloadDto>> Nodes { get; }

        /// <summary>
        /// Connectors.
        /// </summary>
        public IReadOnlyCollection<DiagramConnectorDto<TConnectorPayloadDto>> Connectors { get; }

        /// <summary>
        /// Version is optional and defaults to null, so a state built without it is told apart from
        /// any numbered format version. Unlike the node and connector records, these properties
        /// have no init accessors, so the constructor is the only place they are set.
        /// </summary>
        public DiagramStateDto(IDictionary<string, string> properties, IReadOnlyCollection<DiagramNodeDto<TNodePayloadDto>> nodes, IReadOnlyCollection<DiagramConnectorDto<TConnectorPayloadDto>> connectors, int? version = null)
        {
            Version = version;
            // Properties, nodes and connectors are stored by reference without copying or null
            // checks; changes to the caller's collections show through this record.
            Properties = properties;
            Nodes = nodes;
            Connectors = connectors;
        }
    }
}
