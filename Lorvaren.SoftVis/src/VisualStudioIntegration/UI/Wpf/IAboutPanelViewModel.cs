using Lorvaren.Util.UI.Wpf.Commands;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf
{
    /// <summary>
    /// The about panel: product information with the buy, licence and release notes actions.
    /// </summary>
    public interface IAboutPanelViewModel
    {
        DelegateCommand BuyCommand { get; set; }
        DelegateCommand ActivateCommand { get; set; }
        DelegateCommand StartTrialCommand { get; set; }
        DelegateCommand ShowLicenseTermsCommand { get; set; }
        DelegateCommand ShowReleaseNotesCommand { get; set; }
    }
}
