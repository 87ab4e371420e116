using Lorvaren.Util.UI.Wpf.ViewModels;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.Dialogs.Activation
{
    public sealed class LicenseKeyDialogViewModel : ViewModelBase
    {
        public string LicenseKey { get; set; }
    }
}
