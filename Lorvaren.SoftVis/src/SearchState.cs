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
        Finished = 3,

        /// <summary>
        /// A search that stopped before it finished, by cancellation or by an error.
        /// </summary>
        Aborted = 4,

        /// <summary>
        /// The Roslyn model's name for Unknown.
        /// </summary>
        Idle = Unknown
    }
}
