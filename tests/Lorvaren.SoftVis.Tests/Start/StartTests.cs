/*
 * Tests how the composition root starts, what licensing does when nothing is licensed, and the
 * window commands and window title, with no workspace provider and a HostUi fake that records
 * shown windows and titles. Each test starts a fresh root through StartAsync, which leaves
 * licensing to the root unless a service is passed in. HostUi throws NotSupportedException from
 * every member these tests have no use for, and its ShowDiagramWindowAsync can be made to throw a
 * chosen exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Tests.Layout;
using Lorvaren.SoftVis.Tests.Diagram;
using Lorvaren.SoftVis.VisualStudioIntegration;
using Lorvaren.SoftVis.VisualStudioIntegration.App;
using Lorvaren.SoftVis.VisualStudioIntegration.App.Services;
using Lorvaren.SoftVis.VisualStudioIntegration.Hosting;
using Lorvaren.SoftVis.VisualStudioIntegration.Licensing;
using Lorvaren.SoftVis.VisualStudioIntegration.UI;
using Xunit;
using IHostUiService = Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.IHostUiService;

namespace Lorvaren.SoftVis.Tests.Start
{
    public class StartTests
    {
        [Fact]
        public async Task Start_ValidatesAsNotLicensed_AndRegistersTheWindowCommands_TheGatedOneDisabled()
        {
            var (root, commands) = await StartAsync(new HostUi());

            // With no licensing service given, the root ends up not licensed.
            Assert.Equal(LicensingState.NotLicensed, root.LicensingService.LicensingInfo.State);
            // Twelve commands, IDs 0x0100 to 0x010B in order with none skipped.
            Assert.Equal(new[] { 0x0100, 0x0101, 0x0102, 0x0103, 0x0104, 0x0105, 0x0106, 0x0107, 0x0108, 0x0109, 0x010A, 0x010B }, commands.Select(i => i.CommandId));
            // The diagram window command stays enabled without a licence.
            Assert.True(await GetCommand(commands, "ShowDiagramWindowCommand").IsEnabledAsync());
            // The status monitor command is gated off without a licence.
            Assert.False(await GetCommand(commands, "ShowStatusMonitorWindowCommand").IsEnabledAsync());
            // Starting leaves no task running in the task monitor.
            Assert.Empty(root.TaskMonitor.Tasks);
        }

        [Fact]
        public async Task ActivationAndTrial_AreRefused_AndLeaveTheStateAsItWas()
        {
            var (root, _) = await StartAsync(new HostUi());
            var changes = 0;
            // Counts LicensingInfoChanged events raised after this point.
            root.LicensingService.LicensingInfoChanged += _ => changes++;

            // Both calls return licensing info instead of throwing; each result is checked below.
            var activation = await root.LicensingService.ActivateAsync("ABCD-1234");
            var trial = await root.LicensingService.StartTrialAsync("someone@example.org");

            Assert.Equal(LicensingState.NotLicensed, activation.State);
            Assert.Equal(LicensingState.NotLicensed, trial.State);
            Assert.Equal(LicensingState.NotLicensed, root.LicensingService.LicensingInfo.State);
            // Refusals raise no LicensingInfoChanged event.
            Assert.Equal(0, changes);
            // The outcome message starts with the failure text.
            Assert.StartsWith("Activation failed.", activation.ToActivationOutcomeMessage());
        }

        [Fact]
        public async Task WindowCommands_ShowTheirWindowsThroughTheHost_WhileLicensed()
        {
            var hostUi = new HostUi();
            // With LicensedService the status monitor command is enabled as well.
            var (_, commands) = await StartAsync(hostUi, new LicensedService());

            foreach (var command in new[] { "ShowDiagramWindowCommand", "ShowStatusMonitorWindowCommand" }.Select(i => GetCommand(commands, i)))
                Assert.True(await command.IsEnabledAsync() && await command.ExecuteAsync());

            // Both windows were shown through the host, in the order the commands ran.
            Assert.Equal(new[] { "diagram", "status monitor" }, hostUi.ShownWindows);
        }

        [Fact]
        public async Task WindowCommand_GivesFalse_WhenTheHostFailsOrIsCancelled()
        {
            var hostUi = new HostUi();
            // No licensing service is passed, yet the diagram window command can run, as the first
            // test shows it enabled.
            var (_, commands) = await StartAsync(hostUi);
            var command = GetCommand(commands, "ShowDiagramWindowCommand");

            hostUi.DiagramWindowError = new InvalidOperationException();
            // The host's exception does not escape the command; it gives false instead.
            Assert.False(await command.ExecuteAsync());
            hostUi.DiagramWindowError = new OperationCanceledException();
            // Cancellation is handled the same way and also gives false.
            Assert.False(await command.ExecuteAsync());
        }

        [Fact]
        public async Task Load_NamesTheFileInTheWindowTitle_WithAStarWhileThereAreUnsavedChanges()
        {
            var hostUi = new HostUi();
            var (root, _) = await StartAsync(hostUi);
            // GetTempFileName creates the file, which the finally block deletes whatever happens.
            var path = Path.GetTempFileName();
            try
            {
                // Saving the diagram as started gives a file to load.
                await ((DiagramDocumentService)root.DiagramDocumentService).SaveDiagramAsync(AppDefaults.DiagramId, path);
                await root.DiagramDocumentService.LoadDiagramAsync(AppDefaults.DiagramId, path);
                // The title names only the file, not its folder.
                Assert.Equal("Lorvaren SoftVis - " + Path.GetFileName(path), hostUi.Titles.Last());

                // Clearing the loaded diagram counts as an unsaved change, which the title marks
                // with a trailing star.
                root.DiagramDocumentService.TryGetById(AppDefaults.DiagramId).Value.Entity.Clear();
                Assert.Equal("Lorvaren SoftVis - " + Path.GetFileName(path) + "*", hostUi.Titles.Last());
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Without a licensing service the root validates the licence as the program does.
        /// </summary>
        private static async Task<(CompositionRoot, IReadOnlyList<CommandSpecification>)> StartAsync(HostUi hostUi, ILicensingService licensingService = null)
        {
            // Two constructor calls, as only the second passes a licensing service; the diagram UI
            // factory makes a new TestDiagramUi each time.
            var root = licensingService == null
                ? new CompositionRoot(hostUi, null, (_, _) => new TestDiagramUi(), TestDispatcherProvider.Instance)
                : new CompositionRoot(hostUi, null, (_, _) => new TestDiagramUi(), TestDispatcherProvider.Instance, licensingService);
            return (root, await root.StartAsync());
        }

        /// <summary>
        /// Single throws if no command, or more than one, has that type name.
        /// </summary>
        private static CommandBase GetCommand(IEnumerable<CommandSpecification> commands, string typeName)
            => commands.Single(i => i.CommandType.Name == typeName).Command;

        private sealed class HostUi : IHostUiService
        {
            public List<string> ShownWindows { get; } = new List<string>();
            public List<string> Titles { get; } = new List<string>();
            /// <summary>
            /// When set, ShowDiagramWindowAsync throws it instead of recording the window.
            /// </summary>
            public Exception DiagramWindowError { get; set; }

            public Task ShowDiagramWindowAsync()
            {
                // The method is not async, so the exception is thrown at the call itself rather
                // than returned in a faulted task.
                if (DiagramWindowError != null)
                    throw DiagramWindowError;
                ShownWindows.Add("diagram");
                return Task.CompletedTask;
            }

            public Task ShowStatusMonitorWindowAsync()
            {
                ShownWindows.Add("status monitor");
                return Task.CompletedTask;
            }

            public Task UpdateCommandUiAsync() => Task.CompletedTask;

            public Task SetDiagramWindowTitleAsync(string title)
            {
                Titles.Add(title);
                return Task.CompletedTask;
            }

            public Task<SolutionItems> GetSelectedSolutionExplorerItemsAsync() => throw new NotSupportedException();
            public Task<SolutionItems> GetSolutionExplorerItemsAsync(IEnumerable<SolutionItemSpecification> specifications) => throw new NotSupportedException();
            public Task<bool> IsSolutionFullyLoadedAsync() => throw new NotSupportedException();
            public Task RunOnUiThreadWithProgressDialogAsync(string waitMessage, Func<IProgress<ProgressData>, CancellationToken, Task> asyncFunc,
                TimeSpan? delayToShowDialog = null) => throw new NotSupportedException();
            public void RunOnUiThread(Action func) => throw new NotSupportedException();
            public void RunOnUiThread(Func<Task> asyncMethod) => throw new NotSupportedException();
            public Task RunOnUiThreadAsync(Action func) => throw new NotSupportedException();
            public Task<T> RunOnUiThreadAsync<T>(Func<T> func) => throw new NotSupportedException();
            public Task RunOnUiThreadAsync(Func<Task> asyncMethod) => throw new NotSupportedException();
            public Task<T> RunOnUiThreadAsync<T>(Func<Task<T>> asyncMethod) => throw new NotSupportedException();
        }
    }
}
