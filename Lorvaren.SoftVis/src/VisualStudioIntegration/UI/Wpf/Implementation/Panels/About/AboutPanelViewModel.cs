using Lorvaren.Util.UI.Wpf.Commands;
using Lorvaren.Util.UI.Wpf.ViewModels;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.Panels.About
{
    /// <summary>
    /// The commands are set once, before the panel is shown, so they raise no change notification.
    /// </summary>
    public sealed class AboutPanelViewModel : ViewModelBase, IAboutPanelViewModel
    {
        public DelegateCommand BuyCommand { get; set; }
        public DelegateCommand ActivateCommand { get; set; }
        public DelegateCommand StartTrialCommand { get; set; }
        public DelegateCommand ShowLicenseTermsCommand { get; set; }
        public DelegateCommand ShowReleaseNotesCommand { get; set; }
    }
}
