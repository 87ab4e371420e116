/*
 * Holds a diagram node descriptor's fields as one record for persisted data, with a discriminator
 * value to tell descriptor kinds apart.
 */
using Lorvaren.SoftVis.Modeling;
using System.Collections.Generic;

namespace Lorvaren.SoftVis.Diagramming.Persistence.V1
{
    /// <summary>
    /// Every field but Discriminator, Accessibility and Origin is nullable, so any of them may be
    /// left unset.
    /// </summary>
    public sealed record RoslynDiagramNodeDescriptorDto(
        RoslynDiagramNodeDescriptorDiscriminator Discriminator,
        string? SymbolName,
        string? FullyQualifiedName,
        string? FullName,
        IReadOnlyCollection<string>? Symbols,
        string? Description,
        bool? IsDescriptionVisible,
        bool? IsAbstract,
        bool? IsStatic,
        ModelNodeAccessibility Accessibility,
        ModelOrigin Origin,
        bool? IsDisposable,
        int? NamespaceLevel);
}
