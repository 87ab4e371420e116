/*
 * Holds one connector in serialized form: string ids of its source and target nodes, stereotype
 * and tooltip text, route points as strings, and a payload whose type the caller picks. The
 * constructor fills each init-only property from the argument of the same name, and Deconstruct
 * hands them back in that same order, so positional construction and deconstruction mirror each
 * other.
 */
using System.Collections.Generic;

namespace Lorvaren.SoftVis.Diagramming.Implementation.Persistence
{
    /// <summary>
    /// An object for connector serialization.
    /// </summary>
    public sealed record DiagramConnectorDto<TPayloadDto>
    {
        /// <summary>
        /// Id.
        /// </summary>
        public string Id { get; init; }

        /// <summary>
        /// Source node id.
        /// </summary>
        public string SourceNodeId { get; init; }

        /// <summary>
        /// Target node id.
        /// </summary>
        public string TargetNodeId { get; init; }

        /// <summary>
        /// Stereotype.
        /// </summary>
        public string Stereotype { get; init; }

        /// <summary>
        /// Tooltip.
        /// </summary>
        public string Tooltip { get; init; }

        /// <summary>
        /// Route points.
        /// </summary>
        public IReadOnlyCollection<string> Route { get; init; }

        /// <summary>
        /// Custom payload.
        /// </summary>
        public TPayloadDto Payload { get; init; }

        /// <summary>
        /// Parameters share the property names, so each assignment needs "this." to target the
        /// property; no argument is checked for null.
        /// </summary>
        public DiagramConnectorDto(string Id, string SourceNodeId, string TargetNodeId, string Stereotype, string Tooltip, IReadOnlyCollection<string> Route, TPayloadDto Payload)
        {
            this.Id = Id;
            this.SourceNodeId = SourceNodeId;
            this.TargetNodeId = TargetNodeId;
            this.Stereotype = Stereotype;
            this.Tooltip = Tooltip;
            // The collection reference itself is stored, not a copy of its items.
            this.Route = Route;
            this.Payload = Payload;
        }

        /// <summary>
        /// The out parameters follow the constructor's order, so reordering either one silently
        /// swaps values for positional callers.
        /// </summary>
        public void Deconstruct(out string Id, out string SourceNodeId, out string TargetNodeId, out string Stereotype, out string Tooltip, out IReadOnlyCollection<string> Route, out TPayloadDto Payload)
        {
            Id = this.Id;
            SourceNodeId = this.SourceNodeId;
            TargetNodeId = this.TargetNodeId;
            Stereotype = this.Stereotype;
            Tooltip = this.Tooltip;
            Route = this.Route;
            Payload = this.Payload;
        }
    }
}
