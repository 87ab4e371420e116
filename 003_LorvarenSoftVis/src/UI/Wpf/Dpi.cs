namespace Lorvaren.SoftVis.UI.Wpf
{
    /// <summary>
    /// A resolution in dots per inch, as images of the diagram are exported with.
    /// </summary>
    public readonly record struct Dpi(int Value);
}
