using System;
using Lorvaren.SoftVis.Diagramming.Definition;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf
{
    /// <summary>
    /// The status bar of the diagram window: licensing text on the left, the diagram's and model's sizes on the
    /// right, with a link to clear the model.
    /// </summary>
    public interface IStatusBarViewModel
    {
        string LeftStatusText { get; set; }

        event Action ClearModelRequested;

        void UpdateFromDiagramState(IDiagramState diagramState);
    }
}
