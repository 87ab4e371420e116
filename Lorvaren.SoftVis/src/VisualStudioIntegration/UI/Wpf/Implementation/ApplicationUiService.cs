/*
 * Implements the application's UI operations with WPF and the host UI service. Dialogs, message
 * boxes and file pickers are built in private synchronous methods and run on the UI thread through
 * RunOnUiThreadAsync. Window, solution-explorer and command-state requests are forwarded to the
 * host service. The about panel's commands are wired once in the constructor to forward to this
 * class's settable command properties, so those properties can be assigned or replaced later.
 */
namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation
{
    using System;
    using System.Diagnostics;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using Lorvaren.SoftVis.VisualStudioIntegration.Shell;
    using Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.Dialogs.About;
    using Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.Dialogs.Activation;
    using Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.Dialogs.LicenseTerms;
    using Lorvaren.Util.UI.Wpf.Commands;
    using Microsoft.Win32;
    using static System.Windows.MessageBoxButton;
    using static System.Windows.MessageBoxImage;
    using static System.Windows.MessageBoxResult;

    /// <summary>
    /// Implements the application-level user interface API with WPF.
    /// </summary>
    internal sealed class ApplicationUiService : IApplicationUiService
    {
        private readonly IHostUiService _hostUiService;
        private readonly IAboutPanelViewModel _aboutPanelViewModel;

        /// <summary>
        /// These are assigned by callers after construction; while one is null, the matching
        /// about-panel button does nothing.
        /// </summary>
        public DelegateCommand BuyCommand { get; set; }
        public DelegateCommand ActivateCommand { get; set; }
        public DelegateCommand StartTrialCommand { get; set; }
        public DelegateCommand ShowLicenseTermsCommand { get; set; }
        public DelegateCommand ShowReleaseNotesCommand { get; set; }

        public ApplicationUiService(IHostUiService hostUiService, IAboutPanelViewModel aboutPanelViewModel)
        {
            _hostUiService = hostUiService;
            _aboutPanelViewModel = aboutPanelViewModel;

            // Each lambda reads its property when it runs rather than capturing it now, while it
            // is still null.
            _aboutPanelViewModel.BuyCommand = new DelegateCommand(() => BuyCommand?.Execute());
            _aboutPanelViewModel.ActivateCommand = new DelegateCommand(() => ActivateCommand?.Execute());
            _aboutPanelViewModel.StartTrialCommand = new DelegateCommand(() => StartTrialCommand?.Execute());
            _aboutPanelViewModel.ShowLicenseTermsCommand = new DelegateCommand(() => ShowLicenseTermsCommand?.Execute());
            _aboutPanelViewModel.ShowReleaseNotesCommand = new DelegateCommand(() => ShowReleaseNotesCommand?.Execute());
        }

        public async Task ShowAboutDialogAsync()
        {
            await _hostUiService.RunOnUiThreadAsync(ShowAboutDialog).ConfigureAwait(false);
        }

        public async Task ShowLicenseTermsDialogAsync(string licenseFilePath)
        {
            await _hostUiService.RunOnUiThreadAsync(() => ShowLicenseTermsDialog(licenseFilePath)).ConfigureAwait(false);
        }

        public async Task<string> GetLicenseKeyFromUserAsync()
        {
            return await _hostUiService.RunOnUiThreadAsync(GetLicenseKeyFromUser).ConfigureAwait(false);
        }

        private void ShowAboutDialog()
        {
            var window = new AboutDialog { DataContext = _aboutPanelViewModel };
            // Blocks until the dialog closes. The dialog binds to the injected view model, whose
            // commands are the forwarders set in the constructor.
            window.ShowModal();
        }

        private static void ShowLicenseTermsDialog(string licenseFilePath)
        {
            var dialog = new LicenseTermsDialog(licenseFilePath);
            dialog.ShowModal();
        }

        /// <summary>
        /// Returns null unless the dialog result is true; otherwise it returns whatever key the
        /// view model holds, which may be empty.
        /// </summary>
        private static string GetLicenseKeyFromUser()
        {
            var viewModel = new LicenseKeyDialogViewModel();
            var window = new LicenseKeyDialog { DataContext = viewModel };
            bool? dialogResult = window.ShowModal();
            if (dialogResult != true)
                return null;

            return viewModel.LicenseKey;
        }

        /// <summary>
        /// Runs synchronously on the calling thread and returns an already completed task; any
        /// exception from Process.Start reaches the caller directly.
        /// </summary>
        public Task NavigateToUrlAsync(string url)
        {
            var psi = new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true // Without this, it throws exception about "cannot find specified file"
            };
            Process.Start(psi);
            return Task.CompletedTask;
        }

        public async Task ShowMessageBoxAsync(string message, bool isError = false)
        {
            // isError only changes the icon; the box always has a single OK button.
            MessageBoxImage messageBoxType = isError ? Error : Information;

            await _hostUiService
                .RunOnUiThreadAsync(() => MessageBox.Show(message, "CalroFen", MessageBoxButton.OK, messageBoxType))
                .ConfigureAwait(false);
        }

        public async Task<bool> ShowConfirmationDialogAsync(string message)
        {
            return await _hostUiService.RunOnUiThreadAsync(() => ShowConfirmationDialog(message)).ConfigureAwait(false);
        }

        public bool ShowConfirmationDialog(string message)
        {
            // True only for Yes; No or closing the box gives false.
            return MessageBox.Show(message, "CalroFen", YesNo, Question) == Yes;
        }

        public async Task ShowDiagramWindowAsync()
        {
            await _hostUiService.ShowDiagramWindowAsync().ConfigureAwait(false);
        }

        public async Task ShowStatusMonitorWindowAsync()
        {
            await _hostUiService.ShowStatusMonitorWindowAsync().ConfigureAwait(false);
        }

        public async Task<string> SelectFilenameForSavingAsync(string title, string filter, string defaultExt)
        {
            return await _hostUiService.RunOnUiThreadAsync(() => SelectFilenameForSaving(title, filter, defaultExt)).ConfigureAwait(false);
        }

        private static string SelectFilenameForSaving(string title, string filter, string defaultExt)
        {
            // Only the overwrite prompt guards the choice: neither file nor folder existence is
            // checked, and a chosen shortcut is returned as is, not resolved.
            var saveFileDialog = new SaveFileDialog
            {
                Title = title,
                Filter = filter,
                DefaultExt = defaultExt,
                AddExtension = true,
                CheckFileExists = false,
                CheckPathExists = false,
                CustomPlaces = null,
                DereferenceLinks = false,
                OverwritePrompt = true
            };

            var selected = saveFileDialog.ShowDialog();
            // A cancelled or closed dialog yields null.
            return selected == true ? saveFileDialog.FileName : null;
        }

        public async Task<string> SelectFilenameForOpeningAsync(string title, string filter, string defaultExt)
        {
            return await _hostUiService.RunOnUiThreadAsync(() => SelectFilenameForOpening(title, filter, defaultExt)).ConfigureAwait(false);
        }

        private static string SelectFilenameForOpening(string title, string filter, string defaultExt)
        {
            // Existence checks and name validation are off, so the returned path may not exist. A
            // single file is chosen, and a chosen shortcut is returned as is, not resolved.
            var openFileDialog = new OpenFileDialog
            {
                Title = title,
                Filter = filter,
                DefaultExt = defaultExt,
                AddExtension = true,
                CheckFileExists = false,
                CheckPathExists = false,
                CustomPlaces = null,
                ShowReadOnly = false,
                DereferenceLinks = false,
                Multiselect = false,
                ValidateNames = false
            };

            var selected = openFileDialog.ShowDialog();
            return selected == true ? openFileDialog.FileName : null;
        }

        public async Task<SolutionItems> GetSelectedSolutionExplorerItemsAsync()
        {
            return await _hostUiService.GetSelectedSolutionExplorerItemsAsync().ConfigureAwait(false);
        }

        public async Task<SolutionItems> GetSolutionExplorerItemsAsync(
            System.Collections.Generic.IEnumerable<SolutionItemSpecification> solutionItemSpecifications)
        {
            return await _hostUiService.GetSolutionExplorerItemsAsync(solutionItemSpecifications).ConfigureAwait(false);
        }

        public async Task<bool> IsSolutionFullyLoadedAsync()
        {
            return await _hostUiService.IsSolutionFullyLoadedAsync().ConfigureAwait(false);
        }

        public async Task ExecuteWithProgressDialogAsync(
            string waitMessage,
            Func<IProgress<ProgressData>, CancellationToken, Task> asyncFunc,
            TimeSpan? delayToShowDialog = null)
        {
            await _hostUiService.RunOnUiThreadWithProgressDialogAsync(waitMessage, asyncFunc, delayToShowDialog).ConfigureAwait(false);
        }

        /// <summary>
        /// Overload for work that has no progress to report. It reports one empty, non-cancelable
        /// ProgressData before starting asyncFunc and ignores the cancellation token.
        /// </summary>
        public async Task ExecuteWithProgressDialogAsync(string waitMessage, Func<Task> asyncFunc, TimeSpan? delayToShowDialog = null)
        {
            await _hostUiService.RunOnUiThreadWithProgressDialogAsync(waitMessage,
                (progress, _) =>
                {
                    progress.Report(new ProgressData(String.Empty, false));
                    return asyncFunc();
                }, delayToShowDialog).ConfigureAwait(false);
        }

        public async Task UpdateUiCommandStatesAsync()
        {
            await _hostUiService.UpdateCommandUiAsync().ConfigureAwait(false);
        }

        public async Task UpdateDiagramWindowTitleAsync(string title)
        {
            await _hostUiService.SetDiagramWindowTitleAsync(title);
        }
    }
}
