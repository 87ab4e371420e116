using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;

namespace Lorvaren.SoftVis.VisualStudioIntegration.ToolWindow
{
    /// <summary>
    /// The Visual Studio tool window that holds the diagram: its content is the diagram UI service's control.
    /// </summary>
    [Guid("08090c18-c07f-4c61-8514-6268740a748f")]
    public sealed class DiagramToolWindow : ToolWindowPane
    {
        public DiagramToolWindow(object diagramToolControl)
        {
            Caption = "Lorvaren SoftVis";
            Content = diagramToolControl;
        }
    }
}
