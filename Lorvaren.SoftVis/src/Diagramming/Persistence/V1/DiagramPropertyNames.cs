namespace Lorvaren.SoftVis.Diagramming.Persistence.V1
{
    /// <summary>
    /// Property names used in serialization.
    /// Note: no separate enum type for these names in order to keep the serialized form
    /// sipmle (a flat array of strings).
    /// </summary>
    public static class DiagramPropertyNames
    {
        /// <summary>
        /// The value is written into saved diagrams, so renaming it breaks loading of existing
        /// files.
        /// </summary>
        public const string AreNodeDescriptionsVisibleName = "AreNodeDescriptionsVisible";
    }
}
