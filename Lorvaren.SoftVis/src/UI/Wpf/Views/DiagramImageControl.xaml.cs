using System.Windows.Controls;

namespace Lorvaren.SoftVis.UI.Wpf.Views
{
    /// <summary>
    /// What an exported diagram image shows; rendered off screen.
    /// </summary>
    public partial class DiagramImageControl : UserControl
    {
        public DiagramImageControl()
        {
            InitializeComponent();
        }
    }
}
