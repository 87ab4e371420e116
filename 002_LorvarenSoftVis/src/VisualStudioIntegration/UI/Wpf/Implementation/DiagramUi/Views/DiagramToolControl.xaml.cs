using System.Windows.Controls;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.DiagramUi.Views
{
    /// <summary>
    /// The content of the diagram tool window.
    /// </summary>
    public partial class DiagramToolControl : UserControl
    {
        public DiagramToolControl()
        {
            InitializeComponent();
        }
    }
}
