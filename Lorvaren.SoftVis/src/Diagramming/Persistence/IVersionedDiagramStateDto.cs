namespace Lorvaren.SoftVis.Diagramming.Persistence
{
    /// <summary>
    /// All DTOs that are externally persisted and are compatibility-sensitive should implement this interface.
    /// </summary>
    public interface IVersionedDiagramStateDto
    {
        /// <summary>
        /// The version of the DTO. Nullable for backward compatibility when version info was not yet introduced.
        /// </summary>
        int? Version { get; }
    }
}
