using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Lorvaren.SoftVis.Diagramming;
using Lorvaren.SoftVis.UI;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI
{
    /// <summary>
    /// Provides integration with Visual Studio UI elements.
    /// </summary>
    public interface IHostUiService
    {
        void ShowAboutDialog();
        string GetLicenseKeyFromUser();
        void ShowLicenseTermsDialog(string licenseFilePath);
        Task ShowDiagramWindowAsync(Diagram diagram);
        Task ShowDiagramToolWindowAsync();
        Task ShowStatusMonitorToolWindowAsync();
        /// <summary>
        /// Creates a new editor frame. Its pane is fetched in a separate step through
        /// GetWindowPaneAsync.
        /// </summary>
        Task<IVsWindowFrame> CreateNewDiagramEditorFrameAsync();
        Task<IVsWindowPane> GetWindowPaneAsync(IVsWindowFrame frame);

        /// <summary>
        /// Returns the items currently selected in Solution Explorer. The next method instead
        /// resolves items from given specifications.
        /// </summary>
        Task<SolutionItems> GetSelectedSolutionExplorerItemsAsync();
        Task<SolutionItems> GetSolutionExplorerItemsAsync(IEnumerable<SolutionItemSpecification> solutionItemSpecifications);

        Task<bool> IsSolutionFullyLoadedAsync();

        /// <summary>
        /// Initiates the update of the command UI elements.
        /// </summary>
        Task UpdateCommandUiAsync();

        /// <summary>
        /// Executes the given function.
        /// </summary>
        /// <param name="waitMessage"></param>
        /// <param name="asyncFunc">Function receives 2 parameters a progress: could be used to send progress info to the dialog, and a cancellationToken:
        /// used to identify if user requests the cancel operation, and pass it to the async task to interrupt it.</param>
        /// <param name="delayToShowDialog">OPTIONAL: NULL means always show dialog, otherwise the time the func should look at first to be too long
        /// and show the status dialog.</param>
        Task RunOnUiThreadWithProgressDialogAsync(string waitMessage, Func<IProgress<ProgressData>, CancellationToken, Task> asyncFunc, TimeSpan? delayToShowDialog = null);

        /// <summary>
        /// Runs the given func on the UI thread and waits for the operation to complete on the UI thread before returning.
        /// </summary>
        void RunOnUiThread(Action func);

        /// <summary>
        /// Runs the given asyncMethod on the UI thread and waits for the operation to complete on the UI thread before returning.
        /// 
        /// WARNING: Do not call this method from a thread that is currently in a COM call under VS UI thread,
        /// because the UI thread might be waiting of this thread thus a deadlock occurs!
        /// </summary>
        void RunOnUiThread(Func<Task> asyncMethod);

        /// <summary>
        /// Runs the given func on the UI thread and waits for the operation to complete on the UI thread before returning.
        /// </summary>
        Task RunOnUiThreadAsync(Action func);

        /// <summary>
        /// Executes the given func on the UI thread.
        /// </summary>
        Task<T> RunOnUiThreadAsync<T>(Func<T> func);

        /// <summary>
        /// Waits for the operation to complete on the UI thread before returning.
        /// </summary>
        Task RunOnUiThreadAsync(Func<Task> asyncMethod);

        /// <summary>
        /// The result-returning form of the Func&lt;Task&gt; overload. It runs the method on the UI
        /// thread and yields its result once it completes.
        /// </summary>
        Task<T> RunOnUiThreadAsync<T>(Func<Task<T>> asyncMethod);
    }
}
