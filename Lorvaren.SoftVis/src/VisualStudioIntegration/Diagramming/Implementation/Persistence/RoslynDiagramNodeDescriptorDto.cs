using System.Collections.Generic;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Diagramming.Implementation.Persistence
{
    /// <summary>
    /// A serializable DTO of node descriptors.
    /// </summary>
    public sealed record RoslynDiagramNodeDescriptorDto(RoslynDiagramNodeDescriptorDiscriminator Discriminator, string SymbolName, string FullyQualifiedName,
        string FullName, IReadOnlyCollection<string> Symbols, string Description, bool? IsDescriptionVisible, bool? IsAbstract, bool? IsStatic, ModelNodeAccessibility Accessibility,
        ModelOrigin Origin, bool? IsDisposable, int? NamespaceLevel);
}
