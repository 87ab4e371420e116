namespace Lorvaren.SoftVis.UI
{
    /// <summary>
    /// Lists the different types of arrow heads.
    /// </summary>
    public enum ArrowHeadType
    {
        /// <summary>
        /// None is listed last, so the default value is Simple, not None.
        /// </summary>
        Simple,
        Hollow,
        Solid,
        None
    }
}
