using System.IO;
using Microsoft.VisualStudio.PlatformUI;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.Dialogs.LicenseTerms
{
    /// <summary>
    /// Shows the text of the license terms file.
    /// </summary>
    public partial class LicenseTermsDialog : DialogWindow
    {
        public LicenseTermsDialog(string licenseFilePath)
        {
            InitializeComponent();
            LicenseTermsTextBox.Text = File.ReadAllText(licenseFilePath);
        }
    }
}
