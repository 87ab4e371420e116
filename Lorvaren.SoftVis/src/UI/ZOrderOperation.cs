namespace Lorvaren.SoftVis.UI
{
    /// <summary>
    /// Identifies an operation that modifies the z-order of something.
    /// </summary>
    public enum ZOrderOperation
    {
        /// <summary>
        /// Values are implicit, 0 to 3, so reordering members changes their numbers.
        /// </summary>
        ToFront,
        ToBack,
        BringForward,
        SendBackward
    };
}
