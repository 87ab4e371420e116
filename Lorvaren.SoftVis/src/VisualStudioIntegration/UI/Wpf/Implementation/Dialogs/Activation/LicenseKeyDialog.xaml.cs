using System.Windows;
using Microsoft.VisualStudio.PlatformUI;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.Dialogs.Activation
{
    /// <summary>
    /// Asks for a license key; its DataContext is a LicenseKeyDialogViewModel. ShowModal gives true only on Activate.
    /// </summary>
    public partial class LicenseKeyDialog : DialogWindow
    {
        public LicenseKeyDialog()
        {
            InitializeComponent();
        }

        private void OnActivateClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
