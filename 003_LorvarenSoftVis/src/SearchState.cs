namespace Lorvaren.SoftVis
{
    /// <summary>
    /// The state of a search operation.
    /// </summary>
    public enum SearchState
    {
        /// <summary>
        /// Default value, before any search has run.
        /// </summary>
        Unknown = 0,
        Searching = 1,
        Cancelled = 2,
        Finished = 3
    }
}
