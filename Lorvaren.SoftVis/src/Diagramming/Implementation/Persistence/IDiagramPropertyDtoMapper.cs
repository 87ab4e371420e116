namespace Lorvaren.SoftVis.Diagramming.Implementation.Persistence
{
    /// <summary>
    /// Converts the value of a diagram property to its text form and back.
    /// </summary>
    public interface IDiagramPropertyDtoMapper
    {
        string ToDto(string key, object value);
        object FromDto(string key, string valueDto);
    }
}
