/*
 * Opens the status monitor window and reports success once the UI service call completes;
 * enablement is left to the base class.
 */
using System.Threading.Tasks;
using Lorvaren.SoftVis.VisualStudioIntegration.Licensing;
using Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf;

namespace Lorvaren.SoftVis.VisualStudioIntegration.App.Commands
{
    internal sealed class ShowStatusMonitorWindowCommand : CommandBase
    {
        private readonly IApplicationUiService _applicationUiService;

        public ShowStatusMonitorWindowCommand(ILicensingService licensingService, IApplicationUiService applicationUiService) : base(licensingService)
        {
            _applicationUiService = applicationUiService;
        }

        protected override async Task<bool> ExecuteCoreAsync(object parameter)
        {
            await _applicationUiService.ShowStatusMonitorWindowAsync().ConfigureAwait(false);
            return true;
        }
    }
}
