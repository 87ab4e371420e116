/*
 * Builds a selector item from a model node's id, name and stereotype, read once when the item is
 * made.
 */
using Lorvaren.SoftVis.Modeling.Definition;

namespace Lorvaren.SoftVis.UI.Wpf.ViewModels
{
    public sealed class RelatedNodeItemViewModelFactory : IRelatedNodeItemUiFactory
    {
        public IRelatedNodeItemUi Create(IModelNode modelNode)
        {
            return new RelatedNodeItemViewModel(modelNode.Id, modelNode.Name, modelNode.Stereotype);
        }
    }
}
