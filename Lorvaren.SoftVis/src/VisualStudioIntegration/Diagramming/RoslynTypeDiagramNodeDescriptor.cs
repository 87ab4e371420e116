/*
 * A descriptor for type nodes. RoslynDiagramShapeFactory fills IsDisposable from the type's
 * interfaces, and every other field matches the common node descriptor.
 */
using System.Collections.Immutable;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Diagramming
{
    /// <summary>
    /// Adds to the common node fields whether the type is disposable.
    /// </summary>
    public sealed record RoslynTypeDiagramNodeDescriptor(
        string SymbolName,
        string FullName = null,
        IImmutableList<RoslynSymbolId> SymbolIds = null,
        string Description = null,
        bool IsDescriptionVisible = false,
        bool IsAbstract = false,
        bool IsStatic = false,
        ModelNodeAccessibility Accessibility = ModelNodeAccessibility.NotApplicable,
        ModelOrigin Origin = ModelOrigin.Unknown,
        bool IsDisposable = false)
        : RoslynDiagramNodeDescriptor(SymbolName, FullName, SymbolIds, Description, IsDescriptionVisible, IsAbstract, IsStatic, Accessibility, Origin)
    {
        /// <summary>
        /// Returns a copy with only the visibility flag changed. The copy stays a type descriptor,
        /// so IsDisposable and the other fields carry over.
        /// </summary>
        public override RoslynDiagramNodeDescriptor WithIsDescriptionVisible(bool newValue) => this with { IsDescriptionVisible = newValue };
    }
}
