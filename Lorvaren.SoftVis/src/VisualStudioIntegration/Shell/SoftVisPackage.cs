/*
 * Hands Visual Studio's services to the composition root, starts it, and then wires the root's
 * output into the shell. InitializeAsync builds the root on the UI thread, passing a callback that
 * creates the diagram tool's UI service when the root calls it. It then turns each command
 * specification into a menu command and connects that UI service to licensing updates and to the
 * add items command. Visual Studio later asks GetAsyncToolWindowFactory and
 * InitializeToolWindowAsync for the two tool windows. Those answers come from objects made during
 * InitializeAsync, so the windows can only be created after it has run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Lorvaren.SoftVis.VisualStudioIntegration.App;
using Lorvaren.SoftVis.VisualStudioIntegration.App.Commands;
using Lorvaren.SoftVis.VisualStudioIntegration.Hosting;
using Lorvaren.SoftVis.VisualStudioIntegration.ToolWindow;
using Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation;
using Microsoft;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Task = System.Threading.Tasks.Task;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Shell
{
    /// <summary>
    /// The start in Visual Studio (loaded through source.extension.vsixmanifest): hands the host's services to the
    /// composition root, starts it and registers its commands, which SoftVisPackage.vsct places in menus.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true, AllowsBackgroundLoading = true)]
    [Guid(PackageGuidString)]
    [ProvideAutoLoad(VSConstants.UICONTEXT.ShellInitialized_string, PackageAutoLoadFlags.BackgroundLoad)]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [ProvideToolWindow(typeof(DiagramToolWindow), Style = VsDockStyle.MDI)]
    [ProvideToolWindow(typeof(StatusMonitorToolWindow), Style = VsDockStyle.Tabbed, Window = ToolWindowGuids.Outputwindow)]
    public sealed class SoftVisPackage : AsyncPackage
    {
        public const string PackageGuidString = "1b9c751e-56ac-4aac-8111-abd539bd1457";
        private static readonly Guid CommandSetGuid = new Guid("14654977-016d-433b-a865-20cc70e7ea88");

        private CompositionRoot _compositionRoot;
        private DiagramToolUiService _diagramToolUiService;

        protected override async Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {
            // The service is fetched before the switch to the UI thread; Assumes.Present throws if
            // it is missing.
            var menuCommandService = (OleMenuCommandService)await GetServiceAsync(typeof(IMenuCommandService));
            Assumes.Present(menuCommandService);
            // Dispatcher.CurrentDispatcher below returns the dispatcher of the calling thread, so
            // this switch is what makes the captured dispatcher the UI thread's.
            await JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);

            var roslynWorkspaceProvider = new VisualStudioRoslynWorkspaceProvider(this);
            // The diagram window's view models and control are made here, on the UI thread.
            _compositionRoot = new CompositionRoot(new VisualStudioHostUiService(this), roslynWorkspaceProvider,
                (diagramEntity, aboutPanelViewModel) => _diagramToolUiService = new DiagramToolUiService(diagramEntity, aboutPanelViewModel),
                new UiThreadDispatcherProvider(Dispatcher.CurrentDispatcher));
            // The provider is built before the root, so the root's symbol factory can only be
            // handed to it here; this happens before StartAsync runs.
            roslynWorkspaceProvider.RoslynSymbolFactory = _compositionRoot.RoslynSymbolFactory;
            var commandSpecifications = await _compositionRoot.StartAsync();

            // The await on StartAsync may resume off the UI thread, and adding menu commands needs
            // the UI thread.
            await JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);
            foreach (var commandSpecification in commandSpecifications)
                menuCommandService.AddCommand(CreateMenuCommand(commandSpecification));

            // Reads _diagramToolUiService, which is set only when the composition root has called
            // the factory delegate; if it has not been called yet, this throws.
            JoinDiagramWindow(commandSpecifications);
        }

        /// <summary>
        /// The diagram window shows the licensing state, and the nodes picked on a node (e.g. from its related-node
        /// list) are added by the add items command.
        /// </summary>
        private void JoinDiagramWindow(IReadOnlyList<CommandSpecification> commandSpecifications)
        {
            var licensingService = _compositionRoot.LicensingService;
            _diagramToolUiService.UpdateLicensingInfo(licensingService.LicensingInfo);
            // The event may be raised on any thread, so each change is marshalled to the UI
            // thread; faults are reported under the name given to FileAndForget instead of being
            // awaited.
            licensingService.LicensingInfoChanged += licensingInfo => JoinableTaskFactory.RunAsync(async () =>
            {
                await JoinableTaskFactory.SwitchToMainThreadAsync();
                _diagramToolUiService.UpdateLicensingInfo(licensingInfo);
            }).FileAndForget($"{nameof(SoftVisPackage)}/{nameof(DiagramToolUiService.UpdateLicensingInfo)}");

            // Single throws unless exactly one specification is for AddItemsToDiagramCommand.
            var addItemsToDiagramCommand = commandSpecifications.Single(i => i.CommandType == typeof(AddItemsToDiagramCommand)).Command;
            _diagramToolUiService.ShowModelNodesRequested += (modelNodeIds, nodeCenter, initiatorNodeId) => JoinableTaskFactory.RunAsync(() =>
                    addItemsToDiagramCommand.ExecuteAsync(new AddItemsToDiagramCommandParameters(modelNodeIds, nodeCenter, FollowWithViewport: true, initiatorNodeId)))
                .FileAndForget($"{nameof(SoftVisPackage)}/{nameof(AddItemsToDiagramCommand)}");
        }

        /// <summary>
        /// The command's ID is its specification's number within this package's command set.
        /// </summary>
        private OleMenuCommand CreateMenuCommand(CommandSpecification commandSpecification)
        {
            var command = commandSpecification.Command;
            // An argument passed with the invocation (OleMenuCmdEventArgs.InValue) goes to the
            // command; other event args give null.
            var menuCommand = new OleMenuCommand(
                (_, e) => JoinableTaskFactory.RunAsync(() => command.ExecuteAsync((e as OleMenuCmdEventArgs)?.InValue))
                    .FileAndForget($"{nameof(SoftVisPackage)}/{commandSpecification.CommandType.Name}"),
                new CommandID(CommandSetGuid, commandSpecification.CommandId));

            // Visual Studio asks before showing a menu item and invokes only enabled items.
            menuCommand.BeforeQueryStatus += (_, _) =>
            {
                // Run blocks the UI thread until each async check completes, because the status
                // must be set before the handler returns.
                menuCommand.Visible = JoinableTaskFactory.Run(command.IsVisibleAsync);
                menuCommand.Enabled = JoinableTaskFactory.Run(command.IsEnabledAsync);
            };
            return menuCommand;
        }

        /// <summary>
        /// Returning the package for the two tool windows makes Visual Studio call
        /// InitializeToolWindowAsync below for them.
        /// </summary>
        public override IVsAsyncToolWindowFactory GetAsyncToolWindowFactory(Guid toolWindowType)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            return toolWindowType == typeof(StatusMonitorToolWindow).GUID || toolWindowType == typeof(DiagramToolWindow).GUID
                ? this
                : base.GetAsyncToolWindowFactory(toolWindowType);
        }

        /// <summary>
        /// The result is handed to the tool window's constructor.
        /// </summary>
        protected override Task<object> InitializeToolWindowAsync(Type toolWindowType, int id, CancellationToken cancellationToken)
        {
            // Any type other than the diagram window gets the composition root's task monitor.
            return toolWindowType == typeof(DiagramToolWindow)
                ? Task.FromResult(_diagramToolUiService.DiagramToolControl)
                : Task.FromResult<object>(_compositionRoot.TaskMonitor);
        }
    }
}
