using Lorvaren.SoftVis.Diagramming.Definition;

namespace Lorvaren.SoftVis.Diagramming.Implementation.Persistence
{
    /// <summary>
    /// Converts a diagram state to its DTO, and a DTO to a state builder.
    /// </summary>
    public interface IDiagramStateDtoMapper<TNodePayloadDto, TConnectorPayloadDto>
    {
        DiagramStateDto<TNodePayloadDto, TConnectorPayloadDto> ToDto(IDiagramState diagramState);
        IDiagramStateBuilder FromDto(DiagramStateDto<TNodePayloadDto, TConnectorPayloadDto> diagramStateDto);
    }
}
