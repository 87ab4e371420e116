using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Lorvaren.SoftVis.VisualStudioIntegration.App;
using Lorvaren.SoftVis.VisualStudioIntegration.Hosting;
using Lorvaren.SoftVis.VisualStudioIntegration.ToolWindow;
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

        protected override async Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {
            var menuCommandService = (OleMenuCommandService)await GetServiceAsync(typeof(IMenuCommandService));
            Assumes.Present(menuCommandService);
            await JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);

            var roslynWorkspaceProvider = new VisualStudioRoslynWorkspaceProvider(this);
            _compositionRoot = new CompositionRoot(new VisualStudioHostUiService(this), roslynWorkspaceProvider, null, null,
                new UiThreadDispatcherProvider(Dispatcher.CurrentDispatcher));
            roslynWorkspaceProvider.RoslynSymbolFactory = _compositionRoot.RoslynSymbolFactory;
            var commandSpecifications = await _compositionRoot.StartAsync();

            await JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);
            foreach (var commandSpecification in commandSpecifications)
                menuCommandService.AddCommand(CreateMenuCommand(commandSpecification));
        }

        private OleMenuCommand CreateMenuCommand(CommandSpecification commandSpecification)
        {
            var command = commandSpecification.Command;
            var menuCommand = new OleMenuCommand(
                (_, e) => JoinableTaskFactory.RunAsync(() => command.ExecuteAsync((e as OleMenuCmdEventArgs)?.InValue))
                    .FileAndForget($"{nameof(SoftVisPackage)}/{commandSpecification.CommandType.Name}"),
                new CommandID(CommandSetGuid, commandSpecification.CommandId));

            // Visual Studio asks before showing a menu item and invokes only enabled items.
            menuCommand.BeforeQueryStatus += (_, _) =>
            {
                menuCommand.Visible = JoinableTaskFactory.Run(command.IsVisibleAsync);
                menuCommand.Enabled = JoinableTaskFactory.Run(command.IsEnabledAsync);
            };
            return menuCommand;
        }

        public override IVsAsyncToolWindowFactory GetAsyncToolWindowFactory(Guid toolWindowType)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            return toolWindowType == typeof(StatusMonitorToolWindow).GUID ? this : base.GetAsyncToolWindowFactory(toolWindowType);
        }

        /// <summary>
        /// The result is handed to the tool window's constructor.
        /// </summary>
        protected override Task<object> InitializeToolWindowAsync(Type toolWindowType, int id, CancellationToken cancellationToken)
        {
            return Task.FromResult<object>(_compositionRoot.TaskMonitor);
        }
    }
}
