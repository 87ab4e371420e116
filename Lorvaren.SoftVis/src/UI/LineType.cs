namespace Lorvaren.SoftVis.UI
{
    /// <summary>
    /// Lists the different types of lines.
    /// </summary>
    public enum LineType
    {
        /// <summary>
        /// Solid is zero, so it is the default line type.
        /// </summary>
        Solid,
        LargeDashed,
        SmallDashed,
        Dotted
    }
}
