namespace Lorvaren.SoftVis.Geometry
{
    /// <summary>
    /// Tells whether a rect's stored position means its top-left corner or its center.
    /// </summary>
    public enum RectPositionType
    {
        /// <summary>
        /// Rect's position is the coordinates of its top-left corner.
        /// </summary>
        TopLeft,
        
        /// <summary>
        /// Rect's position is the coordinates of its center.
        /// </summary>
        Center
    }
}
