using System.Threading.Tasks;
using Lorvaren.SoftVis.VisualStudioIntegration.Licensing;
using Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf;

namespace Lorvaren.SoftVis.VisualStudioIntegration.App.Commands
{
    /// <summary>
    /// Base for commands that throw away the unsaved changes of a diagram.
    /// </summary>
    internal abstract class LoseDiagramChangesCommandBase : CommandBase
    {
        private readonly IApplicationUiService _applicationUiService;

        protected LoseDiagramChangesCommandBase(ILicensingService licensingService, IApplicationUiService applicationUiService)
            : base(licensingService)
        {
            _applicationUiService = applicationUiService;
        }

        /// <summary>
        /// Asks the user whether the unsaved changes may be lost.
        /// </summary>
        protected Task<bool> IsLoseChangesConfirmedAsync()
            => _applicationUiService.ShowConfirmationDialogAsync("The diagram has unsaved changes. Do you want to discard them?");
    }
}
