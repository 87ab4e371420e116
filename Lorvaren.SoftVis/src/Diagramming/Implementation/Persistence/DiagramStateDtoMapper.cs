/*
 * Converts a diagram state into a DTO of strings and payload DTOs, and a DTO back into a state
 * builder. Saving walks the properties, the nodes with their parent ids, and the connectors.
 * Loading replays them into a builder from the injected factory. Payloads and property values go
 * through the injected mappers. Geometry goes through the ToString and Parse text forms of the
 * geometry types.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.Util;

namespace Lorvaren.SoftVis.Diagramming.Implementation.Persistence
{
    /// <summary>
    /// Maps diagram states to DTOs and back. Ids and geometry are written in their text forms,
    /// dates in the round-trip format; payloads and properties go through their own mappers.
    /// </summary>
    public sealed class DiagramStateDtoMapper<TNodePayloadDto, TConnectorPayloadDto> : IDiagramStateDtoMapper<TNodePayloadDto, TConnectorPayloadDto>
    {
        private readonly IDiagramStateBuilderFactory _diagramStateBuilderFactory;
        private readonly IDiagramShapePayloadDtoMapper<TNodePayloadDto> _nodePayloadDtoMapper;
        private readonly IDiagramShapePayloadDtoMapper<TConnectorPayloadDto> _connectorPayloadDtoMapper;
        private readonly IDiagramPropertyDtoMapper _propertyDtoMapper;

        public DiagramStateDtoMapper(
            IDiagramStateBuilderFactory diagramStateBuilderFactory,
            IDiagramShapePayloadDtoMapper<TNodePayloadDto> nodePayloadDtoMapper,
            IDiagramShapePayloadDtoMapper<TConnectorPayloadDto> connectorPayloadDtoMapper,
            IDiagramPropertyDtoMapper propertyDtoMapper)
        {
            _diagramStateBuilderFactory = diagramStateBuilderFactory;
            _nodePayloadDtoMapper = nodePayloadDtoMapper;
            _connectorPayloadDtoMapper = connectorPayloadDtoMapper;
            _propertyDtoMapper = propertyDtoMapper;
        }

        public DiagramStateDto<TNodePayloadDto, TConnectorPayloadDto> ToDto(IDiagramState diagramState)
        {
            // Nodes are written in the order GetNodesInTopDownOrder returns. A root node gets a
            // null parent id, because TryGetParentNodeId has nothing to convert.
            return new DiagramStateDto<TNodePayloadDto, TConnectorPayloadDto>(
                diagramState.Properties.ToDictionary(i => i.Key, i => _propertyDtoMapper.ToDto(i.Key, i.Value)),
                diagramState.GetNodesInTopDownOrder().Select(i => ToDto(i, diagramState.TryGetParentNodeId(i.Id).ToNullable())).ToList(),
                diagramState.Connectors.Select(ToDto).ToList());
        }

        private DiagramNodeDto<TNodePayloadDto> ToDto(IDiagramNode node, DiagramNodeId? parentNodeId)
        {
            // CreatedAtUtc uses the "o" round-trip format. IsPinned is written as true or null, so
            // an unpinned node carries no flag once nulls are omitted.
            return new DiagramNodeDto<TNodePayloadDto>(
                node.Id.ToString(),
                parentNodeId?.ToString(),
                node.Name,
                node.Stereotype,
                node.CreatedAtUtc.ToString("o", CultureInfo.InvariantCulture),
                node.AbsoluteTopLeft.ToString(),
                node.HeaderSize.ToString(),
                node.PreferredHeaderSize.ToString(),
                node.Tooltip,
                node.NodeTotalSize.ToString(),
                node.ChildrenAreaTopLeft.ToString(),
                node.ChildrenAreaSize.ToString(),
                SerializationHelper.SerializeBool(node.IsPinned),
                _nodePayloadDtoMapper.ToDto(node.Payload));
        }

        private DiagramConnectorDto<TConnectorPayloadDto> ToDto(IDiagramConnector connector)
        {
            // An undefined route becomes null, and FromDto turns that back into the default,
            // undefined Route. A defined but empty route stays an empty list.
            return new DiagramConnectorDto<TConnectorPayloadDto>(
                connector.Id.ToString(),
                connector.SourceId.ToString(),
                connector.TargetId.ToString(),
                connector.Stereotype,
                connector.Tooltip,
                connector.Route.IsDefined ? connector.Route.Select(i => i.ToString()).ToList() : null,
                _connectorPayloadDtoMapper.ToDto(connector.Payload));
        }

        /// <summary>
        /// Nodes are added first, then placed under their parents, then connected.
        /// </summary>
        public IDiagramStateBuilder FromDto(DiagramStateDto<TNodePayloadDto, TConnectorPayloadDto> diagramStateDto)
        {
            var diagramStateBuilder = _diagramStateBuilderFactory.Create();

            // A DTO whose properties, nodes or connectors are null, for example because they were
            // omitted from the JSON, is treated as empty.
            foreach (var property in diagramStateDto.Properties ?? new Dictionary<string, string>())
                diagramStateBuilder.AddOrUpdateProperty(property.Key, _propertyDtoMapper.FromDto(property.Key, property.Value));

            var nodeDtos = diagramStateDto.Nodes ?? new List<DiagramNodeDto<TNodePayloadDto>>();
            foreach (var nodeDto in nodeDtos)
                diagramStateBuilder.AddNode(FromDto(nodeDto));

            // Parents are set only after every node exists. A parent listed after its child in the
            // DTO is therefore already present when UpdateNodeParent runs.
            foreach (var nodeDto in nodeDtos.Where(i => i.ParentId != null))
                diagramStateBuilder.UpdateNodeParent(DiagramNodeId.Parse(nodeDto.Id), DiagramNodeId.Parse(nodeDto.ParentId));

            // Connectors come last, so the nodes named by their source and target ids have already
            // been added.
            foreach (var connectorDto in diagramStateDto.Connectors ?? new List<DiagramConnectorDto<TConnectorPayloadDto>>())
                diagramStateBuilder.AddConnector(FromDto(connectorDto));

            return diagramStateBuilder;
        }

        private DiagramNode FromDto(DiagramNodeDto<TNodePayloadDto> nodeDto)
        {
            // RoundtripKind keeps the Kind encoded in the "o" string, so a UTC time written with a
            // trailing Z comes back as Utc. A missing or false IsPinned gives Automatic layout;
            // only an explicit true pins the node.
            return new DiagramNode(
                DiagramNodeId.Parse(nodeDto.Id),
                nodeDto.Name,
                nodeDto.Stereotype,
                nodeDto.Tooltip,
                _nodePayloadDtoMapper.FromDto(nodeDto.Payload),
                DateTime.Parse(nodeDto.CreatedAtUtc, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
                Point2D.Parse(nodeDto.AbsoluteTopLeft),
                Size2D.Parse(nodeDto.NodeTotalSize),
                Size2D.Parse(nodeDto.HeaderContentSize),
                Size2D.Parse(nodeDto.PreferredHeaderSize),
                Vector2D.Parse(nodeDto.ChildrenAreaTopLeft),
                Size2D.Parse(nodeDto.ChildrenAreaSize),
                nodeDto.IsPinned == true ? DiagramShapeLayoutMode.Pinned : DiagramShapeLayoutMode.Automatic);
        }

        private DiagramConnector FromDto(DiagramConnectorDto<TConnectorPayloadDto> connectorDto)
        {
            return new DiagramConnector(
                DiagramConnectorId.Parse(connectorDto.Id),
                DiagramNodeId.Parse(connectorDto.SourceNodeId),
                DiagramNodeId.Parse(connectorDto.TargetNodeId),
                connectorDto.Stereotype,
                connectorDto.Tooltip,
                connectorDto.Route == null ? default : new Route(connectorDto.Route.Select(Point2D.Parse)),
                _connectorPayloadDtoMapper.FromDto(connectorDto.Payload));
        }
    }
}
