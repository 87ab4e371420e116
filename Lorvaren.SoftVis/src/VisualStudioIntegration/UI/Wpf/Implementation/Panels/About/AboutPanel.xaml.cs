using System.Windows.Controls;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.Panels.About
{
    /// <summary>
    /// Binds to an IAboutPanelViewModel.
    /// </summary>
    public partial class AboutPanel : UserControl
    {
        public AboutPanel()
        {
            InitializeComponent();
        }
    }
}
