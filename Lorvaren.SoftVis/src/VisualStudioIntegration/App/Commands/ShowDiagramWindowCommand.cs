/*
 * Shows the diagram window. The command is always enabled and reports success once the window call
 * completes.
 */
using System.Threading.Tasks;
using Lorvaren.SoftVis.VisualStudioIntegration.Licensing;
using Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf;

namespace Lorvaren.SoftVis.VisualStudioIntegration.App.Commands
{
    /// <summary>
    /// Fixed behavior:
    /// - shows the external window containing the diagram (if it is not displayed already)
    /// </summary>
    internal sealed class ShowDiagramWindowCommand : CommandBase
    {
        private readonly IApplicationUiService _applicationUiService;

        public ShowDiagramWindowCommand(ILicensingService licensingService, IApplicationUiService applicationUiService) 
            : base(licensingService)
        {
            _applicationUiService = applicationUiService;
        }

        public override Task<bool> IsEnabledAsync()
        {
            // Overrides the base enablement, so the window can be opened whatever conditions the
            // base class would apply.
            return Task.FromResult(true);
        }

        protected override async Task<bool> ExecuteCoreAsync(object parameter)
        {
            await _applicationUiService.ShowDiagramWindowAsync().ConfigureAwait(false);
            return true;
        }
    }
}
