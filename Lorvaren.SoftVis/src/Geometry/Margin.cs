namespace Lorvaren.SoftVis.Geometry
{
    /// <summary>
    /// The widths of the four sides of a border, like WPF's Thickness.
    /// </summary>
    public readonly record struct Margin(double Left, double Top, double Right, double Bottom)
    {
        public Margin(double all)
            : this(all, all, all, all)
        {
        }
    }
}
