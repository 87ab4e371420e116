using System;
using Lorvaren.SoftVis.Diagramming.Definition;

namespace Lorvaren.SoftVis.Diagramming.Implementation
{
    /// <summary>
    /// Creates diagram state builders of the kind the given function makes.
    /// </summary>
    public sealed class DiagramStateBuilderFactory : IDiagramStateBuilderFactory
    {
        private readonly Func<IDiagramStateBuilder> _createBuilder;

        public DiagramStateBuilderFactory(Func<IDiagramStateBuilder> createBuilder)
        {
            _createBuilder = createBuilder;
        }

        public IDiagramStateBuilder Create() => _createBuilder();
    }
}
