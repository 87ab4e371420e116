/*
 * Exports an image of the diagram to a PNG file chosen by the user. An empty diagram is rejected
 * with a message. A save dialog that yields no name returns false, and a name that does not end in
 * .png is refused with a message. Otherwise the base class renders the image under a progress
 * dialog and the callback writes it to the file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.VisualStudioIntegration.Licensing;
using Lorvaren.SoftVis.VisualStudioIntegration.UI;
using Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf;
using Lorvaren.Util.UI.Wpf.Imaging;

namespace Lorvaren.SoftVis.VisualStudioIntegration.App.Commands
{
    internal sealed class ExportImageToFileCommand : DiagramImageCreatorCommandBase
    {
        public ExportImageToFileCommand(ILicensingService licensingService, IDiagramDocumentService diagramDocumentService, IApplicationUiService applicationUiService)
            : base(licensingService, diagramDocumentService, applicationUiService)
        {
        }

        protected override async Task<bool> ExecuteCoreAsync(object parameter)
        {
            if (DiagramDocument.Entity.CurrentState.IsEmpty)
            {
                await ApplicationUiService.ShowMessageBoxAsync("The diagram is empty.", false).ConfigureAwait(false);
                return false;
            }

            var filename = await ApplicationUiService.SelectFilenameForSavingAsync("Export Diagram Image to File", "PNG Image Files (*.png)|*.png", "png").ConfigureAwait(false);
            // A null or whitespace name is treated as a cancelled dialog, without a message.
            if (string.IsNullOrWhiteSpace(filename))
                return false;

            // The check ignores case, so "diagram.PNG" passes while "diagram.jpg" is refused with
            // a message.
            if (!filename.EndsWith(".png", StringComparison.InvariantCultureIgnoreCase))
            {
                await ApplicationUiService.ShowMessageBoxAsync("Only PNG file format is supported. Please select a file with .png extension.", false).ConfigureAwait(false);
                return false;
            }

            try
            {
                await CreateAndStoreImageAsync("Exporting diagram image to file...",
                    (bitmapSource, progress, _) =>
                    {
                        progress?.Report(new ProgressData("Exporting image file: " + filename));
                        ExportBitmapAsPng(bitmapSource, filename);
                    }).ConfigureAwait(false);

                return true;
            }
            catch (ArgumentException e) when (e.Message.Contains("dimensions"))
            {
                // Only ArgumentExceptions whose message contains "dimensions" reach this handler;
                // any other ArgumentException propagates unchanged.
                await ApplicationUiService.ShowMessageBoxAsync("Failed to create the image because it is too large. Please select a smaller DPI value.", false).ConfigureAwait(false);
                return false;
            }
        }

        private static void ExportBitmapAsPng(System.Windows.Media.Imaging.BitmapSource bitmapSource, string filename)
        {
            // File.Create overwrites an existing file, and the using statement disposes the stream
            // even if PNG encoding throws.
            using (var fileStream = File.Create(filename))
                bitmapSource.ToPng(fileStream);
        }
    }
}
