using Lorvaren.SoftVis.Modeling.Definition;

namespace Lorvaren.SoftVis.UI.Wpf.ViewModels
{
    /// <summary>
    /// Shows a related model node by its name and stereotype.
    /// </summary>
    public sealed class RelatedNodeItemViewModel : IRelatedNodeItemUi
    {
        public RelatedNodeItemViewModel(ModelNodeId id, string name, string stereotype)
        {
            Id = id;
            Name = name;
            Stereotype = stereotype;
        }

        public ModelNodeId Id { get; }
        public string Name { get; }
        public string Stereotype { get; }
    }
}
