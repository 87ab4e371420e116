/*
 * Turns a model node into an item for a related-node selector list.
 */
using Lorvaren.SoftVis.Modeling.Definition;

namespace Lorvaren.SoftVis.UI.Wpf.ViewModels
{
    public interface IRelatedNodeItemUiFactory
    {
        IRelatedNodeItemUi Create(IModelNode modelNode);
    }
}
