namespace Lorvaren.SoftVis.Diagramming.Persistence.V1
{
    /// <summary>
    /// Enumerates the different types of diagram node descriptors for Roslyn nodes.
    /// Used for serialization/deserialization, persistence stability is paramount.
    /// </summary>
    public enum RoslynDiagramNodeDescriptorDiscriminator 
    {
        /// <summary>
        /// Persisted values: RoslynNamespace was added after Other, so keep this order to keep
        /// stored ordinals valid.
        /// </summary>
        RoslynType,
        RoslynMember,
        Other,
        RoslynNamespace
    }
}
