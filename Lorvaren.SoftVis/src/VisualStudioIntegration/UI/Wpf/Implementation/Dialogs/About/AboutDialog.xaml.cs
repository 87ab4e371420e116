using Microsoft.VisualStudio.PlatformUI;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.Dialogs.About
{
    /// <summary>
    /// Shows the about panel; its DataContext is the IAboutPanelViewModel.
    /// </summary>
    public partial class AboutDialog : DialogWindow
    {
        public AboutDialog()
        {
            InitializeComponent();
        }
    }
}
