namespace Lorvaren.SoftVis
{
    /// <summary>
    /// Defines the origin of a symbol/relationship.
    /// </summary>
    public enum ModelOrigin
    {
        /// <summary>
        /// Unknown is the default value, used when the source cannot be determined.
        /// </summary>
        Unknown,
        SourceCode,
        Metadata
    }
}
