/*
 * Extends the node descriptor with a fully qualified name and a namespace level for namespace
 * nodes, passing every shared property through to the base record.
 */
using System.Collections.Immutable;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Diagramming
{
    public sealed record RoslynNamespaceDiagramNodeDescriptor(
        string SymbolName,
        string FullyQualifiedName,
        int NamespaceLevel,
        string FullName = null,
        IImmutableList<RoslynSymbolId> SymbolIds = null,
        string Description = null,
        bool IsDescriptionVisible = false,
        bool IsAbstract = false,
        bool IsStatic = false,
        ModelNodeAccessibility Accessibility = ModelNodeAccessibility.NotApplicable,
        ModelOrigin Origin = ModelOrigin.Unknown) 
        : RoslynDiagramNodeDescriptor(SymbolName, FullName, SymbolIds, Description, IsDescriptionVisible, IsAbstract, IsStatic, Accessibility, Origin)
    {
        /// <summary>
        /// Rebuilds the whole record with only the visibility flag replaced, so the copy stays a
        /// namespace descriptor and keeps FullyQualifiedName and NamespaceLevel.
        /// </summary>
        public override RoslynDiagramNodeDescriptor WithIsDescriptionVisible(bool newValue) =>
            new RoslynNamespaceDiagramNodeDescriptor(SymbolName, FullyQualifiedName, NamespaceLevel, FullName, SymbolIds,
                Description, newValue, IsAbstract, IsStatic, Accessibility, Origin);
    }
}
