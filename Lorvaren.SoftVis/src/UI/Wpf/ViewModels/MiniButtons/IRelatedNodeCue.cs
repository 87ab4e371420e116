namespace Lorvaren.SoftVis.UI.Wpf.ViewModels
{
    /// <summary>
    /// A small mark on a node telling that it has related nodes that are not on the diagram.
    /// </summary>
    public interface IRelatedNodeCue
    {
    }
}
