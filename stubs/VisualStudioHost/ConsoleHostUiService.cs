// Stands in for Visual Studio's host UI, which cannot run here: tool windows and the command UI are printed, the UI
// thread is the caller's thread. WPF dialogs that ApplicationUiService shows through RunOnUiThread* cannot be created
// under Mono; they fail there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.SoftVis.VisualStudioIntegration;
using Lorvaren.SoftVis.VisualStudioIntegration.Hosting;
using Lorvaren.SoftVis.VisualStudioIntegration.UI;
using Lorvaren.Util.TaskMonitoring;
using Lorvaren.Util.Threading;
using IHostUiService = Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.IHostUiService;

namespace Lorvaren.SoftVis.VisualStudioHost
{
    internal sealed class ConsoleHostUiService : IHostUiService
    {
        private string _diagramWindowTitle = "Lorvaren SoftVis";

        public ITaskMonitor TaskMonitor { get; set; }

        /// <summary>
        /// The registered commands, as Visual Studio's menu command service holds them.
        /// </summary>
        public IReadOnlyList<CommandSpecification> Commands { get; set; } = Array.Empty<CommandSpecification>();

        public static string GetCommandName(CommandSpecification commandSpecification)
        {
            var typeName = commandSpecification.CommandType.Name;
            return typeName.EndsWith("Command") ? typeName.Substring(0, typeName.Length - "Command".Length) : typeName;
        }

        public Task ShowDiagramWindowAsync()
        {
            Console.WriteLine($"[window shown] {_diagramWindowTitle}");
            return Task.CompletedTask;
        }

        public Task SetDiagramWindowTitleAsync(string title)
        {
            _diagramWindowTitle = title;
            Console.WriteLine($"[window title] {title}");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Prints what StatusControl lists: the task monitor's tasks.
        /// </summary>
        public Task ShowStatusMonitorWindowAsync()
        {
            var tasks = TaskMonitor.Tasks;
            Console.WriteLine($"[window shown] Lorvaren SoftVis Status Monitor: {tasks.Count} background tasks");
            foreach (var task in tasks)
                Console.WriteLine($"  {task.TaskName}  {task.ExecutionStatus}  {task.CompletedItemCount} / {task.TotalItemCount}");
            return Task.CompletedTask;
        }

        /// <summary>
        /// The Solution Explorer selection: paths typed with the command.
        /// </summary>
        public IReadOnlyCollection<string> SelectedPaths { get; set; } = Array.Empty<string>();

        /// <summary>
        /// A typed path points to a folder, a project file or a file, as a Solution Explorer item does.
        /// </summary>
        public static SolutionItemSpecification GetSolutionItemSpecification(string path)
        {
            var fullPath = Path.GetFullPath(path);
            if (Directory.Exists(fullPath))
                return new SolutionItemSpecification(SolutionItemSpecificationType.PhysicalFolder, fullPath);

            return fullPath.EndsWith(".csproj", StringComparison.OrdinalIgnoreCase)
                ? new SolutionItemSpecification(SolutionItemSpecificationType.Project, fullPath)
                : new SolutionItemSpecification(SolutionItemSpecificationType.PhysicalFile, fullPath);
        }

        public Task<SolutionItems> GetSelectedSolutionExplorerItemsAsync()
            => GetSolutionExplorerItemsAsync(SelectedPaths.Select(GetSolutionItemSpecification));

        /// <summary>
        /// A folder stands for the C# files under it; the solution has no solution folders.
        /// </summary>
        public Task<SolutionItems> GetSolutionExplorerItemsAsync(IEnumerable<SolutionItemSpecification> solutionItemSpecifications)
        {
            var items = solutionItemSpecifications.SelectMany(i =>
            {
                switch (i.Type)
                {
                    case SolutionItemSpecificationType.Project:
                        return new[] { (SolutionItemType.Project, i.Path) };
                    case SolutionItemSpecificationType.PhysicalFolder:
                        return Directory.GetFiles(i.Path, "*.cs", SearchOption.AllDirectories).Select(j => (SolutionItemType.Document, j));
                    default:
                        return new[] { (SolutionItemType.Document, i.Path) };
                }
            });
            return Task.FromResult(new SolutionItems(items.ToList()));
        }

        /// <summary>
        /// The solution folder is loaded before the host starts.
        /// </summary>
        public Task<bool> IsSolutionFullyLoadedAsync() => Task.FromResult(true);

        /// <summary>
        /// Asks each command for its state, as Visual Studio does before showing a menu.
        /// </summary>
        public async Task UpdateCommandUiAsync()
        {
            foreach (var commandSpecification in Commands)
            {
                var command = commandSpecification.Command;
                var isVisible = await command.IsVisibleAsync();
                var isEnabled = await command.IsEnabledAsync();
                Console.WriteLine($"  {GetCommandName(commandSpecification),-40} 0x{commandSpecification.CommandId:X4}  " +
                    $"{(isVisible ? "visible" : "hidden")}  {(isEnabled ? "enabled" : "disabled")}");
            }
        }

        public async Task RunOnUiThreadWithProgressDialogAsync(string waitMessage,
            Func<IProgress<ProgressData>, CancellationToken, Task> asyncFunc, TimeSpan? delayToShowDialog = null)
        {
            Console.WriteLine($"[wait dialog] {waitMessage}");
            var progress = new Progress<ProgressData>(i => Console.WriteLine($"[wait dialog] {i.ProgressText} {i.CurrentStep}/{i.TotalSteps}"));
            await asyncFunc(progress, CancellationToken.None);
        }

        public void RunOnUiThread(Action func) => func();

        public void RunOnUiThread(Func<Task> asyncMethod) => asyncMethod().FireAndForget();

        public Task RunOnUiThreadAsync(Action func)
        {
            func();
            return Task.CompletedTask;
        }

        public Task<T> RunOnUiThreadAsync<T>(Func<T> func) => Task.FromResult(func());

        public Task RunOnUiThreadAsync(Func<Task> asyncMethod) => asyncMethod();

        public Task<T> RunOnUiThreadAsync<T>(Func<Task<T>> asyncMethod) => asyncMethod();
    }
}
