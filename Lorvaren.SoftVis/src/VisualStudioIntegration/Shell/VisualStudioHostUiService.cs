/*
 * Carries out the composition root's host requests against Visual Studio: showing and titling the
 * tool windows, reading the solution, refreshing command UI, showing a wait dialog and running
 * work on the UI thread. Each member that touches a shell service first switches to the UI thread
 * through the package's JoinableTaskFactory, so callers may call from any thread. Solution items
 * come from two places. One is the current Solution Explorer selection. The other is a list of
 * specifications whose folders are expanded. Both end in a flat list of project paths and document
 * paths, built by recursive expansion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.SoftVis.VisualStudioIntegration.ToolWindow;
using Lorvaren.SoftVis.VisualStudioIntegration.UI;
using Lorvaren.Util.Threading;
using EnvDTE;
using EnvDTE80;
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
        // The kinds of Solution Explorer items that hold other items (EnvDTE's vsProjectKindSolutionFolder and
        // vsProjectItemKindPhysicalFolder).
        private const string SolutionFolderKind = "{66A26720-8FB5-11D2-AA7E-00C04F688DDE}";
        private const string PhysicalFolderKind = "{6BB5F8EF-4483-11D3-8BCF-00C04F8EC28C}";

        /// <summary>
        /// Source of the services, the joinable task factory and the disposal token used by every
        /// method.
        /// </summary>
        private readonly AsyncPackage _package;

        public VisualStudioHostUiService(AsyncPackage package)
        {
            _package = package;
        }

        /// <summary>
        /// create: true makes the window if it does not exist yet.
        /// </summary>
        public async Task ShowDiagramWindowAsync()
        {
            await _package.ShowToolWindowAsync(typeof(DiagramToolWindow), 0, create: true, _package.DisposalToken);
        }

        public async Task SetDiagramWindowTitleAsync(string title)
        {
            // Found with create: true, so the title can be set even before the window was ever
            // shown; the caption is set only after switching to the UI thread.
            var window = await _package.FindToolWindowAsync(typeof(DiagramToolWindow), 0, create: true, _package.DisposalToken);
            await _package.JoinableTaskFactory.SwitchToMainThreadAsync();
            window.Caption = title;
        }

        public async Task ShowStatusMonitorWindowAsync()
        {
            await _package.ShowToolWindowAsync(typeof(StatusMonitorToolWindow), 0, create: true, _package.DisposalToken);
        }

        public async Task<SolutionItems> GetSelectedSolutionExplorerItemsAsync()
        {
            var dte = await GetDteAsync();
            // Selected items that are not UIHierarchyItem are dropped; each remaining one is
            // expanded by the recursive overload below.
            var selectedItems = (object[])dte.ToolWindows.SolutionExplorer.SelectedItems;
            return new SolutionItems(selectedItems.OfType<UIHierarchyItem>().SelectMany(i => GetSolutionItems(i.Object)).ToList());
        }

        /// <summary>
        /// A physical folder stands for the files under it, a solution folder for the projects in it.
        /// </summary>
        public async Task<SolutionItems> GetSolutionExplorerItemsAsync(IEnumerable<SolutionItemSpecification> solutionItemSpecifications)
        {
            var dte = await GetDteAsync();
            // Only the solution's top-level projects are searched, so specifications can name only
            // top-level solution folders.
            var solutionFolders = dte.Solution.Projects.OfType<Project>().Where(i => i.Kind == SolutionFolderKind).ToList();
            return new SolutionItems(solutionItemSpecifications.SelectMany(i => GetSolutionItems(i, solutionFolders)).ToList());
        }

        /// <summary>
        /// A project specification's path is passed through unchecked. A solution folder
        /// specification expands every top-level folder with that name. A physical folder
        /// specification lists all files under it on disk, recursively, whether or not they belong
        /// to a project. Any other type is taken as one document path.
        /// </summary>
        private static IEnumerable<(SolutionItemType, string)> GetSolutionItems(SolutionItemSpecification solutionItemSpecification,
            IReadOnlyCollection<Project> solutionFolders)
        {
            switch (solutionItemSpecification.Type)
            {
                case SolutionItemSpecificationType.Project:
                    return new[] { (SolutionItemType.Project, solutionItemSpecification.Path) };
                case SolutionItemSpecificationType.SolutionFolder:
                    return solutionFolders.Where(i => i.Name == solutionItemSpecification.Path).SelectMany(GetSolutionItems);
                case SolutionItemSpecificationType.PhysicalFolder:
                    return Directory.EnumerateFiles(solutionItemSpecification.Path, "*", SearchOption.AllDirectories).Select(i => (SolutionItemType.Document, i));
                default:
                    return new[] { (SolutionItemType.Document, solutionItemSpecification.Path) };
            }
        }

        /// <summary>
        /// A solution expands to its projects, and a solution folder to its subprojects,
        /// recursively. A project yields its full path. A project item yields its first file name
        /// followed by its children, so a file with a nested file gives the parent first, then the
        /// child; a physical folder yields only its children.
        /// </summary>
        private static IEnumerable<(SolutionItemType, string)> GetSolutionItems(object solutionExplorerItem)
        {
            switch (solutionExplorerItem)
            {
                case Solution solution:
                    return solution.Projects.OfType<Project>().SelectMany(GetSolutionItems);
                case Project project when project.Kind == SolutionFolderKind:
                    return project.ProjectItems.OfType<ProjectItem>().Select(i => i.SubProject).Where(i => i != null).SelectMany(GetSolutionItems);
                case Project project:
                    return new[] { (SolutionItemType.Project, project.FullName) };
                case ProjectItem projectItem:
                    // Items without child items give no children.
                    var childItems = projectItem.ProjectItems?.OfType<ProjectItem>().SelectMany(GetSolutionItems) ?? Enumerable.Empty<(SolutionItemType, string)>();
                    return projectItem.Kind == PhysicalFolderKind
                        ? childItems
                        : childItems.Prepend((SolutionItemType.Document, projectItem.FileNames[1]));
                default:
                    return Enumerable.Empty<(SolutionItemType, string)>();
            }
        }

        /// <summary>
        /// DTE is a COM service used only on the UI thread, hence the switch before it is fetched.
        /// </summary>
        private async Task<DTE2> GetDteAsync()
        {
            await _package.JoinableTaskFactory.SwitchToMainThreadAsync();
            var dte = (DTE2)await _package.GetServiceAsync(typeof(SDTE));
            Assumes.Present(dte);
            return dte;
        }

        public async Task<bool> IsSolutionFullyLoadedAsync()
        {
            await _package.JoinableTaskFactory.SwitchToMainThreadAsync();
            var solution = (IVsSolution)await _package.GetServiceAsync(typeof(SVsSolution));
            Assumes.Present(solution);
            // A failing HRESULT from either property throws instead of returning false.
            ErrorHandler.ThrowOnFailure(solution.GetProperty((int)__VSPROPID.VSPROPID_IsSolutionOpen, out var isOpen));
            ErrorHandler.ThrowOnFailure(solution.GetProperty((int)__VSPROPID4.VSPROPID_IsSolutionFullyLoaded, out var isFullyLoaded));
            // True only when a solution is open and Visual Studio reports it as fully loaded.
            return (bool)isOpen && (bool)isFullyLoaded;
        }

        public async Task UpdateCommandUiAsync()
        {
            await _package.JoinableTaskFactory.SwitchToMainThreadAsync();
            var uiShell = (IVsUIShell)await _package.GetServiceAsync(typeof(SVsUIShell));
            Assumes.Present(uiShell);
            // Makes Visual Studio requery command status, which runs the BeforeQueryStatus
            // handlers of the menu commands.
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
            // The Progress is created on the UI thread, so its reports are posted there; steps
            // missing from the data are shown as 0.
            var progress = new Progress<ProgressData>(i => session.Progress.Report(new ThreadedWaitDialogProgressData(
                waitMessage, i.ProgressText, null, i.IsCancelable, i.CurrentStep ?? 0, i.TotalSteps ?? 0)));
            // The work starts on the UI thread and is cancelled through the dialog's cancel button
            // token.
            await asyncFunc(progress, session.UserCancellationToken);
        }

        public void RunOnUiThread(Action func)
        {
            // Returns before the action runs; completion and failure are left to FireAndForget.
            RunOnUiThreadAsync(func).FireAndForget();
        }

        public void RunOnUiThread(Func<Task> asyncMethod)
        {
            RunOnUiThreadAsync(asyncMethod).FireAndForget();
        }

        /// <summary>
        /// The awaitable variants switch to the UI thread and then run the delegate, returning its
        /// result or completion.
        /// </summary>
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
