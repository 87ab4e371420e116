namespace Lorvaren.SoftVis.UI
{
    /// <summary>
    /// Specifies the compass direction of a corner in a rectangle.
    /// </summary>
    public enum RectCorner
    {
        /// <summary>
        /// Listed counterclockwise from the top-left corner, so the implicit values run 0 to 3.
        /// </summary>
        NW, // North West
        SW, // South West
        SE, // South East
        NE  // North East
    }
}
