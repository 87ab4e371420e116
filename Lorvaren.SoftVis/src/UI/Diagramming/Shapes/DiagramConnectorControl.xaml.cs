using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Lorvaren.SoftVis.UI.Diagramming.Shapes
{
    /// <summary>
    /// User interface for a single diagram connector.
    /// </summary>
    public partial class DiagramConnectorControl : UserControl
    {
        public DiagramConnectorControl() 
            : base()
        {
            // Loads the XAML-defined content for this control.
            this.InitializeComponent();
        }
    }
}
