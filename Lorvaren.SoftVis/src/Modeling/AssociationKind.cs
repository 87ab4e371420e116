namespace Lorvaren.SoftVis
{
    /// <summary>
    /// Enumerates the different types of association relationships
    /// (ie. things that look like field declarations).
    /// </summary>
    public enum AssociationKind
    {
        /// <summary>
        /// Optional, ToCollection and ToDictionary refine how the associated member holds its
        /// target.
        /// </summary>
        Normal,
        Optional,
        ToCollection,
        ToDictionary,
    }
}
