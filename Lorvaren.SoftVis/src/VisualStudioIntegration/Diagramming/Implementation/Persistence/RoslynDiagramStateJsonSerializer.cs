/*
 * Specializes the generic diagram state JSON serializer for Roslyn node and connector descriptor
 * DTOs, with all behavior coming from the base class and the supplied mapper.
 */
using Lorvaren.SoftVis.Diagramming.Implementation.Persistence;
using Lorvaren.SoftVis.Diagramming.Persistence.V1;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Diagramming.Implementation.Persistence
{
    public sealed class RoslynDiagramStateJsonSerializer : DiagramStateJsonSerializer<RoslynDiagramNodeDescriptorDto, RoslynDiagramConnectorDescriptorDto>
    {
        public RoslynDiagramStateJsonSerializer(IDiagramStateDtoMapper<RoslynDiagramNodeDescriptorDto, RoslynDiagramConnectorDescriptorDto> mapper)
            : base(mapper)
        {
        }
    }
}
