namespace Lorvaren.SoftVis.UI.Wpf
{
    /// <summary>
    /// Dots per inch of an exported image; 96 is the screen's resolution.
    /// </summary>
    public readonly record struct Dpi(int Value);
}
