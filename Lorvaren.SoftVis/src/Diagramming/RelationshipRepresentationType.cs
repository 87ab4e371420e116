namespace Lorvaren.SoftVis.Diagramming
{
    /// <summary>
    /// Enumerates the visual types of a direct relationship.
    /// </summary>
    public enum RelationshipRepresentationType
    {
        /// <summary>
        /// A connector between two nodes.
        /// </summary>
        Connector,

        /// <summary>
        /// One node is visually nested inside another node.
        /// </summary>
        VisualContainment,

        /// <summary>
        /// The target node is displayed as a member inside the source node.
        /// </summary>
        Member
    }
}
