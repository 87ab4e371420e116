/*
 * Exposes PinAllNodesUiCommand as a CommandBase command built with the licensing service.
 * Execution ignores the given parameter, runs the UI command with null, and completes
 * synchronously with true.
 */
using Lorvaren.SoftVis.UI.Wpf.Commands;
using Lorvaren.SoftVis.VisualStudioIntegration.Licensing;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lorvaren.SoftVis.VisualStudioIntegration.App.Commands
{
    internal sealed class PinAllNodesCommand : CommandBase
    {
        private readonly ICommand _uiCommand;

        public PinAllNodesCommand(ILicensingService licensingService, PinAllNodesUiCommand uiCommand) : base(licensingService)
        {
            _uiCommand = uiCommand;
        }

        protected override Task<bool> ExecuteCoreAsync(object parameter)
        {
            _uiCommand.Execute(null);
            return Task.FromResult(true);
        }
    }
}
