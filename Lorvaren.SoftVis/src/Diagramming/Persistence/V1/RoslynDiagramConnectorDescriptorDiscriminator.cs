namespace Lorvaren.SoftVis.Diagramming.Persistence.V1
{
    /// <summary>
    /// Enumerates the different types of diagram connector descriptors for Roslyn nodes.
    /// Used for serialization/deserialization, persistence stability is paramount.
    /// </summary>
    public enum RoslynDiagramConnectorDescriptorDiscriminator
    {
        /// <summary>
        /// Persisted by name or ordinal; append new kinds only, never reorder or rename.
        /// </summary>
        Association,
        Other
    }
}
