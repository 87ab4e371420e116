/*
 * Copies an image of the diagram to the clipboard. An empty diagram is rejected with a message box
 * and false. Otherwise the base class renders the image under a progress dialog, and the callback
 * reports one more progress message and then puts the bitmap on the clipboard.
 */
using System.Threading.Tasks;
using System.Windows;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.VisualStudioIntegration.Licensing;
using Lorvaren.SoftVis.VisualStudioIntegration.UI;
using Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf;

namespace Lorvaren.SoftVis.VisualStudioIntegration.App.Commands
{
    internal sealed class CopyToClipboardCommand : DiagramImageCreatorCommandBase
    {
        public CopyToClipboardCommand(ILicensingService licensingService, IDiagramDocumentService diagramDocumentService, IApplicationUiService applicationUiService)
            : base(licensingService, diagramDocumentService, applicationUiService)
        {
        }

        protected override async Task<bool> ExecuteCoreAsync(object parameter)
        {
            if (DiagramDocument.Entity.CurrentState.IsEmpty)
            {
                await ApplicationUiService.ShowMessageBoxAsync("The diagram is empty.", false);
                return false;
            }

            await CreateAndStoreImageAsync("Copying image to clipboard...",
                (bitmapSource, progress, _) =>
                {
                    progress?.Report(new ProgressData("Adding image to clipboard"));
                    // The base class resumes on the captured context after rendering, so this call
                    // runs on the caller's context rather than a thread-pool thread.
                    Clipboard.SetImage(bitmapSource);
                }).ConfigureAwait(false);

            return true;
        }
    }
}
