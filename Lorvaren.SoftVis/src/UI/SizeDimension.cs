namespace Lorvaren.SoftVis.UI
{
    /// <summary>
    /// Specifies the dimention(s) of something.
    /// </summary>
    public enum SizeDimension
    {
        Width,
        Height,
        /// <summary>
        /// Both means width and height together; the enum is not a flags combination.
        /// </summary>
        Both
    }
}
