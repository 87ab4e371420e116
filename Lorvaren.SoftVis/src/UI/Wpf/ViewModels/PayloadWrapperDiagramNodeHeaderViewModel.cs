using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.UI.Wpf.ViewModels
{
    /// <summary>
    /// The header of a node whose payload has no header of its own kind: it shows the node's name.
    /// </summary>
    public sealed class PayloadWrapperDiagramNodeHeaderViewModel : DiagramNodeHeaderViewModelBase
    {
        public PayloadWrapperDiagramNodeHeaderViewModel(string name, Margin padding, bool isPinned, bool isLinkedToModel)
            : base(name, stereotype: null, padding, isDescriptionVisible: false, isBusy: false, isPinned, isLinkedToModel)
        {
        }

        public override IDiagramNodeHeader CloneForImageExport()
        {
            return new PayloadWrapperDiagramNodeHeaderViewModel(Name, Padding, isPinned: false, isLinkedToModel: true);
        }
    }
}
