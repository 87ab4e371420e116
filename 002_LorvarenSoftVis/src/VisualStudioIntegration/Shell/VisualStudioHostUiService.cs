using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.SoftVis.VisualStudioIntegration.ToolWindow;
using Lorvaren.SoftVis.VisualStudioIntegration.UI;
using Lorvaren.Util.Threading;
using Microsoft;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using IHostUiService = Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.IHostUiService;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Shell
{
    /// <summary>
    /// The host UI of Visual Studio: its tool windows, solution, command UI, wait dialog and UI thread.
    /// </summary>
    internal sealed class VisualStudioHostUiService : IHostUiService
    {
        private readonly AsyncPackage _package;

        public VisualStudioHostUiService(AsyncPackage package)
        {
            _package = package;
        }

        public async Task ShowDiagramWindowAsync()
        {
            await _package.ShowToolWindowAsync(typeof(DiagramToolWindow), 0, create: true, _package.DisposalToken);
        }

        public async Task SetDiagramWindowTitleAsync(string title)
        {
            var window = await _package.FindToolWindowAsync(typeof(DiagramToolWindow), 0, create: true, _package.DisposalToken);
            await _package.JoinableTaskFactory.SwitchToMainThreadAsync();
            window.Caption = title;
        }

        public async Task ShowStatusMonitorWindowAsync()
        {
            await _package.ShowToolWindowAsync(typeof(StatusMonitorToolWindow), 0, create: true, _package.DisposalToken);
        }

        public Task<SolutionItems> GetSelectedSolutionExplorerItemsAsync()
        {
            throw new NotImplementedException("Solution Explorer items come with the Roslyn workspace.");
        }

        public Task<SolutionItems> GetSolutionExplorerItemsAsync(IEnumerable<SolutionItemSpecification> solutionItemSpecifications)
        {
            throw new NotImplementedException("Solution Explorer items come with the Roslyn workspace.");
        }

        public async Task<bool> IsSolutionFullyLoadedAsync()
        {
            await _package.JoinableTaskFactory.SwitchToMainThreadAsync();
            var solution = (IVsSolution)await _package.GetServiceAsync(typeof(SVsSolution));
            Assumes.Present(solution);
            ErrorHandler.ThrowOnFailure(solution.GetProperty((int)__VSPROPID.VSPROPID_IsSolutionOpen, out var isOpen));
            ErrorHandler.ThrowOnFailure(solution.GetProperty((int)__VSPROPID4.VSPROPID_IsSolutionFullyLoaded, out var isFullyLoaded));
            return (bool)isOpen && (bool)isFullyLoaded;
        }

        public async Task UpdateCommandUiAsync()
        {
            await _package.JoinableTaskFactory.SwitchToMainThreadAsync();
            var uiShell = (IVsUIShell)await _package.GetServiceAsync(typeof(SVsUIShell));
            Assumes.Present(uiShell);
            uiShell.UpdateCommandUI(0);
        }

        public async Task RunOnUiThreadWithProgressDialogAsync(string waitMessage,
            Func<IProgress<ProgressData>, CancellationToken, Task> asyncFunc, TimeSpan? delayToShowDialog = null)
        {
            await _package.JoinableTaskFactory.SwitchToMainThreadAsync();
            var dialogFactory = (IVsThreadedWaitDialogFactory)await _package.GetServiceAsync(typeof(SVsThreadedWaitDialogFactory));
            Assumes.Present(dialogFactory);

            // Without a delay the dialog shows at once.
            using var session = dialogFactory.StartWaitDialog("Lorvaren SoftVis",
                new ThreadedWaitDialogProgressData(waitMessage, null, null, isCancelable: true), delayToShowDialog ?? TimeSpan.Zero);
            var progress = new Progress<ProgressData>(i => session.Progress.Report(new ThreadedWaitDialogProgressData(
                waitMessage, i.ProgressText, null, i.IsCancelable, i.CurrentStep ?? 0, i.TotalSteps ?? 0)));
            await asyncFunc(progress, session.UserCancellationToken);
        }

        public void RunOnUiThread(Action func)
        {
            RunOnUiThreadAsync(func).FireAndForget();
        }

        public void RunOnUiThread(Func<Task> asyncMethod)
        {
            RunOnUiThreadAsync(asyncMethod).FireAndForget();
        }

        public async Task RunOnUiThreadAsync(Action func)
        {
            await _package.JoinableTaskFactory.SwitchToMainThreadAsync();
            func();
        }

        public async Task<T> RunOnUiThreadAsync<T>(Func<T> func)
        {
            await _package.JoinableTaskFactory.SwitchToMainThreadAsync();
            return func();
        }

        public async Task RunOnUiThreadAsync(Func<Task> asyncMethod)
        {
            await _package.JoinableTaskFactory.SwitchToMainThreadAsync();
            await asyncMethod();
        }

        public async Task<T> RunOnUiThreadAsync<T>(Func<Task<T>> asyncMethod)
        {
            await _package.JoinableTaskFactory.SwitchToMainThreadAsync();
            return await asyncMethod();
        }
    }
}
