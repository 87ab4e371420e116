using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.UI.Wpf.ViewModels
{
    /// <summary>
    /// Removes its node from the diagram.
    /// </summary>
    public sealed class CloseMiniButtonViewModel : MiniButtonViewModelBase
    {
        public CloseMiniButtonViewModel()
            : base("Close", new MiniButtonPlacement(1, 0, new Vector2D(-10, 0)))
        {
        }
    }
}
