namespace Lorvaren.SoftVis.UI.Wpf.ViewModels
{
    /// <summary>
    /// The UI of a diagram shape.
    /// </summary>
    public interface IDiagramShapeUi
    {
    }
}
