/*
 * Converts Roslyn-based diagram node descriptors to and from flat DTOs so that diagrams can be
 * saved and loaded. ToDto picks a discriminator from the descriptor's runtime type, copies the
 * fields that all node kinds share, and fills the kind-specific fields only for the matching kind.
 * FromDto reads the discriminator back to choose which descriptor class to construct. On load,
 * missing nullable values get defaults, so a DTO that lacks optional fields still loads. Symbol id
 * lists travel as their string forms and are rebuilt element by element.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Lorvaren.SoftVis.Diagramming.Implementation.Persistence;
using Lorvaren.SoftVis.Diagramming.Persistence.V1;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Diagramming.Implementation.Persistence
{
    /// <summary>
    /// Is able to convert a <see cref="RoslynDiagramNodeDescriptor"/> payload to/from a DTO.
    /// </summary>
    public sealed class RoslynDiagramNodePayloadDtoMapper : IDiagramShapePayloadDtoMapper<RoslynDiagramNodeDescriptorDto>
    {
        /// <summary>
        /// The interface hands this method an untyped object, so the payload's type is checked at
        /// runtime instead of at compile time.
        /// </summary>
        public RoslynDiagramNodeDescriptorDto ToDto(object payload)
        {
            if (payload == null)
                return null;

            // A non-null payload of any other type is rejected, not skipped.
            if (!(payload is RoslynDiagramNodeDescriptor roslynDiagramNode))
                throw new ArgumentException($"Payload was expected to be {nameof(RoslynDiagramNodeDescriptor)}");

            // The arguments are positional, so their order must match the
            // RoslynDiagramNodeDescriptorDto constructor. Kind-specific fields are null whenever
            // the node is not of that kind.
            return new RoslynDiagramNodeDescriptorDto(
                GetDiscriminator(roslynDiagramNode),
                roslynDiagramNode.SymbolName,
                FullyQualifiedNameToDto(roslynDiagramNode),
                roslynDiagramNode.FullName,
                SymbolsToDto(roslynDiagramNode.SymbolIds),
                SerializationHelper.SerializeString(roslynDiagramNode.Description),
                SerializationHelper.SerializeBool(roslynDiagramNode.IsDescriptionVisible),
                SerializationHelper.SerializeBool(roslynDiagramNode.IsAbstract),
                SerializationHelper.SerializeBool(roslynDiagramNode.IsStatic),
                roslynDiagramNode.Accessibility,
                roslynDiagramNode.Origin,
                IsDisposableToDto(roslynDiagramNode),
                NamespaceLevelToDto(roslynDiagramNode));
        }

        private static RoslynDiagramNodeDescriptorDiscriminator GetDiscriminator(RoslynDiagramNodeDescriptor roslynDiagramNodeDescriptor)
        {
            // Any other descriptor subclass is saved as Other and reloads as a plain
            // RoslynDiagramNodeDescriptor, losing its subclass.
            return roslynDiagramNodeDescriptor switch
            {
                RoslynTypeDiagramNodeDescriptor _ => RoslynDiagramNodeDescriptorDiscriminator.RoslynType,
                RoslynNamespaceDiagramNodeDescriptor _ => RoslynDiagramNodeDescriptorDiscriminator.RoslynNamespace,
                _ => RoslynDiagramNodeDescriptorDiscriminator.Other
            };
        }

        private static IReadOnlyCollection<string> SymbolsToDto(System.Collections.Immutable.IImmutableList<RoslynSymbolId> symbolIds)
        {
            // A null list stays null, so an absent list is not confused with an empty one.
            if (symbolIds == null)
                return null;

            // Each id is saved through ToString, and SymbolsFromDto rebuilds it with the
            // RoslynSymbolId string constructor, so the two must stay inverse for ids to survive a
            // round trip.
            return symbolIds.Select(i => i.ToString()).ToList();
        }

        /// <summary>
        /// FullyQualifiedName and NamespaceLevel are written only for namespace nodes, and
        /// IsDisposable only for type nodes. Other kinds write null.
        /// </summary>
        private static string FullyQualifiedNameToDto(RoslynDiagramNodeDescriptor roslynDiagramNodeDescriptor)
        {
            return roslynDiagramNodeDescriptor is RoslynNamespaceDiagramNodeDescriptor namespaceNode
                ? namespaceNode.FullyQualifiedName
                : null;
        }

        private static bool? IsDisposableToDto(RoslynDiagramNodeDescriptor roslynDiagramNodeDescriptor)
        {
            // On load, CreateRoslynTypeDiagramNodeDescriptor reads this value with
            // GetValueOrDefault, so a type node saved without it comes back as not disposable.
            return roslynDiagramNodeDescriptor is RoslynTypeDiagramNodeDescriptor typeNode
                ? SerializationHelper.SerializeBool(typeNode.IsDisposable)
                : null;
        }

        private static int? NamespaceLevelToDto(RoslynDiagramNodeDescriptor roslynDiagramNodeDescriptor)
        {
            // The (int?) cast gives the conditional a nullable result type, so null can be its
            // other branch.
            return roslynDiagramNodeDescriptor is RoslynNamespaceDiagramNodeDescriptor namespaceNode
                ? namespaceNode.NamespaceLevel
                : (int?)null;
        }

        /// <summary>
        /// Fields written for other kinds are not checked here. For example, a RoslynType DTO that
        /// carries a FullyQualifiedName simply has that value ignored.
        /// </summary>
        public object FromDto(RoslynDiagramNodeDescriptorDto payloadDto)
        {
            if (payloadDto == null)
                return null;

            // Unknown discriminator values fall back to a plain node instead of throwing, unlike
            // the connector mapper.
            return payloadDto.Discriminator switch
            {
                RoslynDiagramNodeDescriptorDiscriminator.RoslynType => CreateRoslynTypeDiagramNodeDescriptor(payloadDto),
                RoslynDiagramNodeDescriptorDiscriminator.RoslynNamespace => CreateRoslynNamespaceDiagramNodeDescriptor(payloadDto),
                _ => CreateOtherDiagramNodeDescriptor(payloadDto)
            };
        }

        private static RoslynTypeDiagramNodeDescriptor CreateRoslynTypeDiagramNodeDescriptor(RoslynDiagramNodeDescriptorDto dto)
        {
            // A missing SymbolName loads as "?", while FullName and Description pass through as
            // stored, possibly null. Missing booleans load as false.
            return new RoslynTypeDiagramNodeDescriptor(
                dto.SymbolName ?? "?",
                dto.FullName,
                SymbolsFromDto(dto.Symbols),
                dto.Description,
                dto.IsDescriptionVisible.GetValueOrDefault(),
                dto.IsAbstract.GetValueOrDefault(),
                dto.IsStatic.GetValueOrDefault(),
                dto.Accessibility,
                dto.Origin,
                dto.IsDisposable.GetValueOrDefault());
        }

        private static RoslynNamespaceDiagramNodeDescriptor CreateRoslynNamespaceDiagramNodeDescriptor(RoslynDiagramNodeDescriptorDto dto)
        {
            // The namespace-specific values come before FullName, unlike the other two
            // constructors. For example, a namespace DTO with no FullyQualifiedName and no
            // NamespaceLevel loads with the name "?" and level 1.
            return new RoslynNamespaceDiagramNodeDescriptor(
                dto.SymbolName ?? "?",
                dto.FullyQualifiedName ?? "?",
                dto.NamespaceLevel ?? 1,
                dto.FullName,
                SymbolsFromDto(dto.Symbols),
                dto.Description,
                dto.IsDescriptionVisible.GetValueOrDefault(),
                dto.IsAbstract.GetValueOrDefault(),
                dto.IsStatic.GetValueOrDefault(),
                dto.Accessibility,
                dto.Origin);
        }

        private static RoslynDiagramNodeDescriptor CreateOtherDiagramNodeDescriptor(RoslynDiagramNodeDescriptorDto dto)
        {
            // This path serves both the Other discriminator and any unrecognised value. It drops
            // IsDisposable, FullyQualifiedName and NamespaceLevel even if the DTO has them.
            return new RoslynDiagramNodeDescriptor(
                dto.SymbolName ?? "?",
                dto.FullName,
                SymbolsFromDto(dto.Symbols),
                dto.Description,
                dto.IsDescriptionVisible.GetValueOrDefault(),
                dto.IsAbstract.GetValueOrDefault(),
                dto.IsStatic.GetValueOrDefault(),
                dto.Accessibility,
                dto.Origin);
        }

        private static IImmutableList<RoslynSymbolId> SymbolsFromDto(IEnumerable<string> roslynSymbolIdStrings)
        {
            // A null list is passed on as null, matching SymbolsToDto, so the absent or empty
            // state survives a round trip.
            if (roslynSymbolIdStrings == null)
                return null;

            // An empty string list becomes an empty immutable list, not null, so a saved empty
            // list reloads as empty.
            return roslynSymbolIdStrings.Select(i => new RoslynSymbolId(i)).ToImmutableList();
        }
    }
}
