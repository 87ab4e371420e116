using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Threading;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation
{
    /// <summary>
    /// Contains operations that are only available if the components are hosted within an IDE.
    /// Anything that has specific implementation based on the host environment has an interface here
    /// with multiple implementations.
    /// </summary>
    public interface IHostUiService
    {
        /// <summary>
        /// Shows the tool window that contains the diagram.
        /// </summary>
        Task ShowDiagramWindowAsync();

        /// <summary>
        /// Sets the title of the tool window that contains the diagram.
        /// </summary>
        /// <param name="title">The new title.</param>
        Task SetDiagramWindowTitleAsync(string title);

        /// <summary>
        /// Shows the status monitor window.
        /// </summary>
        Task ShowStatusMonitorWindowAsync();

        /// <summary>
        /// Gets the selected items in the shell's solution explorer.
        /// </summary>
        /// <returns>An items object.</returns>
        Task<SolutionItems> GetSelectedSolutionExplorerItemsAsync();

        /// <summary>
        /// Gets a set of items in the shell's solution explorer.
        /// </summary>
        /// <returns>An items object.</returns>
        Task<SolutionItems> GetSolutionExplorerItemsAsync(IEnumerable<SolutionItemSpecification> solutionItemSpecifications);

        /// <summary>
        /// Checks if a solution is open and fully loaded.
        /// </summary>
        /// <returns>True if a solution is open and fully loaded.</returns>
        Task<bool> IsSolutionFullyLoadedAsync();

        /// <summary>
        /// Updates all commands' state.
        /// </summary>
        Task UpdateCommandUiAsync();

        /// <summary>
        /// Runs asyncFunc on the UI thread behind a progress dialog. It receives a progress
        /// reporter and a cancellation token. delayToShowDialog is optional.
        /// </summary>
        Task RunOnUiThreadWithProgressDialogAsync(string waitMessage,
                Func<IProgress<ProgressData>, CancellationToken, Task> asyncFunc, TimeSpan? delayToShowDialog = null);

        /// <summary>
        /// Both overloads return void, so the caller can neither await completion nor observe
        /// exceptions thrown by asyncMethod.
        /// </summary>
        void RunOnUiThread(Action func);
        void RunOnUiThread(Func<Task> asyncMethod);

        /// <summary>
        /// Awaitable forms. The caller resumes only after the work finishes, and exceptions reach
        /// the awaiting code.
        /// </summary>
        Task RunOnUiThreadAsync(Action func);
        /// <summary>
        /// The generic overloads return the value produced on the UI thread to the caller.
        /// </summary>
        Task<T> RunOnUiThreadAsync<T>(Func<T> func);
        Task RunOnUiThreadAsync(Func<Task> asyncMethod);
        Task<T> RunOnUiThreadAsync<T>(Func<Task<T>> asyncMethod);
    }
}
