using Lorvaren.SoftVis.Modeling.Definition;

namespace Lorvaren.SoftVis.UI.Wpf.ViewModels
{
    /// <summary>
    /// An item of a related-node selector: a model node that is not on the diagram yet.
    /// </summary>
    public interface IRelatedNodeItemUi
    {
        ModelNodeId Id { get; }
    }
}
