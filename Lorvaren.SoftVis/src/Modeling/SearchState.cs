namespace Lorvaren.SoftVis.Modeling
{
    /// <summary>
    /// Enumerates the possible states of a search task against a node in the model.
    /// </summary>
    public enum SearchState
    {
        /// <summary>
        /// Unknown is the default, meaning no search has been started for the node.
        /// </summary>
        Unknown,
        Searching,
        Cancelled,
        Finished
    }
}
