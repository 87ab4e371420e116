namespace Lorvaren.SoftVis.Diagramming.AddSymbolsFlow
{
    /// <summary>
    /// Decides where new nodes first appear before any layout moves them.
    /// </summary>
    public enum InitialPlacement
    {
        /// <summary>
        /// All new nodes are placed in the initial position.
        /// </summary>
        Coincident,

        /// <summary>
        /// New nodes are initially scattered around the source node.
        /// </summary>
        Scattered
    }
}
