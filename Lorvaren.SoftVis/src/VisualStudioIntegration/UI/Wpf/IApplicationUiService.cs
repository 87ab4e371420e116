/*
 * Host-facing UI operations the tool calls into: licensing and release-note commands, message and
 * confirmation prompts, license-key entry, file selection, the diagram and status windows,
 * solution explorer queries, and work run behind a progress dialog. The command properties have
 * setters, so their DelegateCommand instances are assigned from outside the interface.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.Util.UI.Wpf.Commands;
using Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf
{
    /// <summary>
    /// Interface for operations that are too environment-specific to be handled by a base class.
    /// </summary>
    public interface IApplicationUiService
    {
        DelegateCommand BuyCommand { get; set; }
        DelegateCommand ActivateCommand { get; set; }
        DelegateCommand StartTrialCommand { get; set; }
        DelegateCommand ShowLicenseTermsCommand { get; set; }
        DelegateCommand ShowReleaseNotesCommand { get; set; }

        Task ShowAboutDialogAsync();
        Task ShowLicenseTermsDialogAsync(string licenseFilePath);
        Task<string> GetLicenseKeyFromUserAsync();
        Task NavigateToUrlAsync(string url);
        Task ShowMessageBoxAsync(string message, bool isError = false);
        /// <summary>
        /// Blocking and awaitable forms of the same confirmation prompt; an implementation has to
        /// provide both.
        /// </summary>
        bool ShowConfirmationDialog(string message);
        Task<bool> ShowConfirmationDialogAsync(string message);
        Task<string> SelectFilenameForSavingAsync(string title, string filter, string defaultExt);
        Task<string> SelectFilenameForOpeningAsync(string title, string filter, string defaultExt);
        Task ShowDiagramWindowAsync();
        Task ShowStatusMonitorWindowAsync();
        Task<SolutionItems> GetSelectedSolutionExplorerItemsAsync();
        Task<SolutionItems> GetSolutionExplorerItemsAsync(IEnumerable<SolutionItemSpecification> solutionItemSpecifications);
        Task<bool> IsSolutionFullyLoadedAsync();

        /// <summary>
        /// The callback receives a progress reporter and a cancellation token, so the work can
        /// report ProgressData and observe cancellation. The next overload takes plain work with
        /// neither, and in both overloads delayToShowDialog is optional and defaults to null.
        /// </summary>
        Task ExecuteWithProgressDialogAsync(string waitMessage,
            Func<IProgress<ProgressData>, CancellationToken, Task> asyncFunc, TimeSpan? delayToShowDialog = null);
        Task ExecuteWithProgressDialogAsync(string waitMessage, Func<Task> asyncFunc, TimeSpan? delayToShowDialog = null);

        Task UpdateUiCommandStatesAsync();

        Task UpdateDiagramWindowTitleAsync(string title);
    }
}
