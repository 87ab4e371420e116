namespace Lorvaren.SoftVis.Diagramming.Implementation.Persistence
{
    /// <summary>
    /// Converts the payload of a node or connector to its DTO and back.
    /// </summary>
    public interface IDiagramShapePayloadDtoMapper<TPayloadDto>
    {
        TPayloadDto ToDto(object payload);
        object FromDto(TPayloadDto payloadDto);
    }
}
