/*
 * Base for commands that render the diagram to a bitmap and then store it.
 * CreateAndStoreImageAsync runs the work inside the UI service's progress dialog. The diagram UI
 * renders at the export DPI and margin, reporting steps through a ProgressAdapter that turns them
 * into ProgressData for the dialog. The subclass's action then stores the bitmap. Cancellation is
 * logged and out-of-memory shows a message, so neither reaches the caller; other exceptions
 * propagate.
 */
using System;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.UI.Wpf;
using Lorvaren.SoftVis.VisualStudioIntegration.Licensing;
using Lorvaren.SoftVis.VisualStudioIntegration.UI;
using Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf;
using Lorvaren.Util;
using Lorvaren.Util.Progress;
using Lorvaren.Util.UI.Wpf.Imaging;
using Serilog;

namespace Lorvaren.SoftVis.VisualStudioIntegration.App.Commands
{
    internal abstract class DiagramImageCreatorCommandBase : CommandBase
    {
        protected DiagramDocument DiagramDocument { get; }
        protected IApplicationUiService ApplicationUiService { get; }

        protected DiagramImageCreatorCommandBase(ILicensingService licensingService, IDiagramDocumentService diagramDocumentService, IApplicationUiService applicationUiService)
            : base(licensingService)
        {
            // Resolved once, from the fixed diagram id; reading Value assumes the document exists.
            DiagramDocument = diagramDocumentService.TryGetById(AppDefaults.DiagramId).Value;
            ApplicationUiService = applicationUiService;
        }

        protected async Task CreateAndStoreImageAsync(string waitMessage, Action<System.Windows.Media.Imaging.BitmapSource, IProgress<ProgressData>, System.Threading.CancellationToken> storeImageAction)
        {
            await ApplicationUiService.ExecuteWithProgressDialogAsync(waitMessage, async (progress, cancellationToken) =>
            {
                await CreateAndStoreImageCoreAsync(storeImageAction, progress, cancellationToken);
            }).ConfigureAwait(false);
        }

        private async Task CreateAndStoreImageCoreAsync(Action<System.Windows.Media.Imaging.BitmapSource, IProgress<ProgressData>, System.Threading.CancellationToken> storeImageAction,
            IProgress<ProgressData> progress = null, System.Threading.CancellationToken cancellationToken = default)
        {
            try
            {
                // The adapter is created only when a progress sink was supplied; without one,
                // rendering receives null and step reports go nowhere.
                var stepProgress = progress == null ? null : new ProgressAdapter("Generating image...");
                stepProgress?.SetProgress(progress);

                // continueOnCapturedContext is true, so the store action runs on the caller's
                // context instead of a thread-pool thread.
                var bitmapSource = await DiagramDocument.Ui.CreateDiagramImageAsync(
                        DiagramDocument.Ui.ImageExportDpi.Value, DiagramDocument.Ui.ExportedImageMargin, stepProgress, cancellationToken)
                    .ConfigureAwait(continueOnCapturedContext: true);

                // The action gets the original progress sink, not the adapter, so it can report
                // its own free-text ProgressData messages.
                storeImageAction(bitmapSource, progress, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is treated as a normal end: it is logged, nothing is stored, and no
                // error reaches the caller.
                Log.Information("CreateAndStoreImageAsync was cancelled.");
            }
            catch (OutOfMemoryException)
            {
                // Out of memory during rendering or storing is taken to mean the image is too big,
                // so the user is told to pick a smaller DPI.
                await ApplicationUiService.ShowMessageBoxAsync("Cannot generate the image because it is too large. Please select a smaller DPI value.", false).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Updates the bar status with the current handled step.
        /// </summary>
        private sealed class ProgressAdapter : Progress<StepProgress>
        {
            private readonly string _progressText;
            private IProgress<ProgressData> _progress;

            public ProgressAdapter(string progressText)
            {
                _progressText = progressText;
            }

            /// <summary>
            /// Until this is called, reports are dropped by the null-conditional call in OnReport.
            /// </summary>
            public void SetProgress(IProgress<ProgressData> progress)
            {
                _progress = progress;
            }

            /// <summary>
            /// Overriding OnReport without calling the base forwards each report directly, instead
            /// of posting it to a ProgressChanged event through the captured synchronization
            /// context. Step 3 of 10 becomes ProgressData("Generating image...", true, 3, 10).
            /// </summary>
            protected override void OnReport(StepProgress progressData)
            {
                var data = new ProgressData(_progressText, true, progressData.CurrentStep, progressData.TotalSteps);
                _progress?.Report(data);
            }
        }
    }
}
