namespace Lorvaren.SoftVis.UI.Wpf.ViewModels
{
    /// <summary>
    /// The header of a diagram node: the part that shows what the node stands for. Its look depends on the kind of
    /// node; the node keeps its pin and model-link state in step.
    /// </summary>
    public interface IDiagramNodeHeader
    {
        bool IsPinned { get; set; }
        bool IsLinkedToModel { get; set; }

        IDiagramNodeHeader CloneForImageExport();
    }
}
