namespace Lorvaren.SoftVis.UI.Wpf.ViewModels
{
    /// <summary>
    /// The UI of a diagram shape.
    /// </summary>
    public interface IDiagramShapeUi
    {
        /// <summary>
        /// A copy to render into an exported image: no mini buttons, menus or animation.
        /// </summary>
        IDiagramShapeUi CloneForImageExport();
    }
}
