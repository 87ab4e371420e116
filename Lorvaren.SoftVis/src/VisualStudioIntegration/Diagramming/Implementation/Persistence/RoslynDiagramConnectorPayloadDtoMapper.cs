/*
 * Converts connector payloads to and from a DTO for diagram persistence. ToDto records a
 * discriminator, the connector id as a string and, when present, the target labels; FromDto uses
 * the discriminator to rebuild either an association descriptor or a single relationship
 * descriptor. Association labels are stored with their symbol ids so the symbol-to-label map can
 * be restored, while single relationship labels are stored without one. Label text goes through
 * SerializationHelper on the way out and is copied back as stored on the way in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorvaren.SoftVis.Diagramming.Implementation.Persistence;
using Lorvaren.SoftVis.Diagramming.Persistence.V1;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;
using Lorvaren.SoftVis.VisualStudioIntegration.UI;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Diagramming.Implementation.Persistence
{
    /// <summary>
    /// Is able to convert an <see cref="IRoslynDiagramConnectorDescriptor"/> payload to/from a DTO.
    /// </summary>
    public sealed class RoslynDiagramConnectorPayloadDtoMapper : IDiagramShapePayloadDtoMapper<RoslynDiagramConnectorDescriptorDto>
    {
        public RoslynDiagramConnectorDescriptorDto ToDto(object payload)
        {
            if (payload == null)
                return null;

            // Any other payload type is rejected, so only connector descriptors can reach the DTO.
            if (!(payload is IRoslynDiagramConnectorDescriptor diagramConnectorDescriptor))
                throw new ArgumentException($"Payload was expected to be {nameof(IRoslynDiagramConnectorDescriptor)}");

            // Null or empty target labels both produce a null TargetLabels in the DTO.
            var includeTargetLabels = diagramConnectorDescriptor.TargetLabels?.Any() == true;

            return new RoslynDiagramConnectorDescriptorDto(
                GetDiscriminator(diagramConnectorDescriptor),
                diagramConnectorDescriptor.RoslynConnectorId.ToString(),
                includeTargetLabels
                    ? GetTargetLabelDtos(diagramConnectorDescriptor)
                    : null);
        }

        /// <summary>
        /// Only the two known descriptor types map to a discriminator; any other subtype throws,
        /// matching the switch in GetTargetLabelDtos.
        /// </summary>
        private static RoslynDiagramConnectorDescriptorDiscriminator GetDiscriminator(IRoslynDiagramConnectorDescriptor descriptor)
        {
            return descriptor switch
            {
                RoslynAssociationDescriptor _ => RoslynDiagramConnectorDescriptorDiscriminator.Association,
                SingleRoslynRelationshipDescriptor _ => RoslynDiagramConnectorDescriptorDiscriminator.Other,
                _ => throw new ArgumentOutOfRangeException(nameof(descriptor))
            };
        }

        private IReadOnlyCollection<LabelWithSymbolDto> GetTargetLabelDtos(IRoslynDiagramConnectorDescriptor descriptor)
        {
            switch (descriptor)
            {
                case RoslynAssociationDescriptor associationDescriptor:
                {
                    // Each entry keeps its symbol key as a string so that FromDto can restore the
                    // map. For example, roles "b" and "a" are written in the order a, b.
                    return associationDescriptor
                            .RelationshipSymbolIdToConnectorEndLabelMap
                            .Select(i => new LabelWithSymbolDto(ToDto(i.Value), i.Key.ToString()))
                            .OrderBy(i => i.Label.Text2) // By association role name (for the deterministic order of labels in the file).
                            .ToList();
                }

                case SingleRoslynRelationshipDescriptor _:
                {
                    // Labels here carry no symbol, which is why FromDto ignores Symbol for this
                    // type.
                    return descriptor.TargetLabels?.Select(i => new LabelWithSymbolDto(ToDto(i), null)).ToList();
                }

                default:
                    throw new ArgumentOutOfRangeException(nameof(descriptor));
            }
        }

        /// <summary>
        /// CanBeHidden is written through SerializeBool, and FromDto treats a missing value as
        /// false.
        /// </summary>
        private static ConnectorEndLabelDto ToDto(ConnectorEndLabel connectorEndLabel)
        {
            return new ConnectorEndLabelDto(
                SerializationHelper.SerializeString(connectorEndLabel.TextColumn1),
                SerializationHelper.SerializeString(connectorEndLabel.TextColumn2),
                SerializationHelper.SerializeString(connectorEndLabel.Tooltip),
                SerializationHelper.SerializeBool(connectorEndLabel.CanBeHidden));
        }

        public object FromDto(RoslynDiagramConnectorDescriptorDto dto)
        {
            if (dto == null)
                return null;

            // An unknown discriminator throws rather than returning a partial descriptor.
            return dto.Discriminator switch
            {
                RoslynDiagramConnectorDescriptorDiscriminator.Association => CreateRoslynAssociationDescriptor(dto),
                RoslynDiagramConnectorDescriptorDiscriminator.Other => CreateSingleRoslynRelationshipDescriptor(dto),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        private static SingleRoslynRelationshipDescriptor CreateSingleRoslynRelationshipDescriptor(RoslynDiagramConnectorDescriptorDto dto)
        {
            return new SingleRoslynRelationshipDescriptor(
                new RoslynConnectorId(dto.Relationship),
                dto
                    .TargetLabels?
                    .Select(i => FromDto(i.Label))
                    .ToList());
        }

        private static RoslynAssociationDescriptor CreateRoslynAssociationDescriptor(RoslynDiagramConnectorDescriptorDto dto)
        {
            return new RoslynAssociationDescriptor(
                new RoslynConnectorId(dto.Relationship),
                RelationshipSymbolIdToConnectorEndLabelMapFromDto(dto.TargetLabels));
        }

        private static System.Collections.Immutable.IImmutableDictionary<RoslynSymbolId, ConnectorEndLabel>
            RelationshipSymbolIdToConnectorEndLabelMapFromDto(IReadOnlyCollection<LabelWithSymbolDto> dtoTargetLabels)
        {
            // A null label list gives an empty map, which also covers the null that ToDto writes
            // for an association with no labels.
            if (dtoTargetLabels == null)
                return System.Collections.Immutable.ImmutableDictionary<RoslynSymbolId, ConnectorEndLabel>.Empty;

            var builder =
                System.Collections.Immutable.ImmutableDictionary.CreateBuilder<RoslynSymbolId, ConnectorEndLabel>();

            foreach (var labelWithSymbol in dtoTargetLabels)
            {
                // Association labels without a symbol cannot be keyed, so loading fails here.
                if (labelWithSymbol.Symbol == null)
                    throw new Exception("TargetLabelDto.Symbol should not be null for association descriptors.");

                // Builder Add throws on a duplicate key, so two labels with the same symbol string
                // make the load fail.
                builder.Add(new RoslynSymbolId(labelWithSymbol.Symbol), FromDto(labelWithSymbol.Label));
            }

            return builder.ToImmutable();
        }

        private static ConnectorEndLabel FromDto(ConnectorEndLabelDto dto)
        {
            // A missing CanBeHidden becomes false; the text fields are passed through unchanged.
            return new ConnectorEndLabel(dto.Text1, dto.Text2, dto.Tooltip, dto.CanBeHidden.GetValueOrDefault());
        }
    }
}
