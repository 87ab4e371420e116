/*
 * Runs the program's composition root in-process for tests in place of Visual Studio: it is the
 * host UI service, the diagram tool UI and the diagram UI updater at once, and its nested
 * WorkspaceProvider serves an AdhocWorkspace built from the given files. Instances are made only
 * through StartAsync, which builds the root and then stores the commands that ExecuteAsync looks
 * up by type name. Tests set Caret and SelectedFilePaths before running a command and read results
 * through Document, Diagram, Model and the sorted NodeNames and Connectors. Members with no role
 * here either do nothing or throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Tests.Layout;
using Lorvaren.SoftVis.Tests.Start;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.UI.Wpf;
using Lorvaren.SoftVis.UI.Wpf.ViewModels.Updaters;
using Lorvaren.SoftVis.VisualStudioIntegration;
using Lorvaren.SoftVis.VisualStudioIntegration.App;
using Lorvaren.SoftVis.VisualStudioIntegration.Hosting;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation;
using Lorvaren.SoftVis.VisualStudioIntegration.UI;
using Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf;
using Lorvaren.Util;
using Lorvaren.Util.UI.Wpf.Commands;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using IHostUiService = Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.IHostUiService;

namespace Lorvaren.SoftVis.Tests.RoslynDiagram
{
    /// <summary>
    /// The program's object graph, started by its composition root behind the test's licensed service, over C# sources
    /// in an AdhocWorkspace that the test can edit, with a caret and a Solution Explorer selection set by the test, and a
    /// diagram window that remembers what it was told to select and follow.
    /// </summary>
    internal sealed class RoslynDiagramHost : IHostUiService, IDiagramToolUiService, IDiagramUiUpdater
    {
        /// <summary>
        /// EditSource applies its changes to this workspace, which is the one the program reads
        /// through the provider.
        /// </summary>
        private readonly Workspace _workspace;
        private readonly WorkspaceProvider _workspaceProvider;
        /// <summary>
        /// Set by StartAsync; ExecuteAsync cannot find a command before then.
        /// </summary>
        private IReadOnlyList<CommandSpecification> _commands;

        public CompositionRoot Root { get; }
        /// <summary>
        /// Read at the time a command asks for the current symbol, so it must be set before the
        /// command runs.
        /// </summary>
        public (string FilePath, int Line, int Column) Caret { get; set; }
        public IReadOnlyCollection<string> SelectedFilePaths { get; set; } = Array.Empty<string>();
        /// <summary>
        /// Grows with every SelectNodes call and is never cleared.
        /// </summary>
        public List<DiagramNodeId> SelectedNodeIds { get; } = new List<DiagramNodeId>();
        /// <summary>
        /// Returned by the generic RunOnUiThreadAsync in place of the user's answer to a
        /// confirmation.
        /// </summary>
        public bool ConfirmationAnswer { get; set; }
        public int ConfirmationCount { get; private set; }

        /// <summary>
        /// Builds one C# project, Sample, with the core library referenced, and adds each file
        /// under its path as both name and file path, so that EditSource can find it by path.
        /// </summary>
        private RoslynDiagramHost(params (string FilePath, string Text)[] sources)
        {
            var workspace = new AdhocWorkspace();
            var project = workspace.AddProject(ProjectInfo.Create(ProjectId.CreateNewId(), VersionStamp.Create(), "Sample", "Sample", LanguageNames.CSharp,
                metadataReferences: new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) }));
            foreach (var (filePath, text) in sources)
                workspace.AddDocument(DocumentInfo.Create(DocumentId.CreateNewId(project.Id), filePath, filePath: filePath,
                    loader: TextLoader.From(TextAndVersion.Create(SourceText.From(text), VersionStamp.Create()))));

            _workspace = workspace;
            _workspaceProvider = new WorkspaceProvider(this, workspace);
            // The diagram UI factory ignores its arguments and always returns this host, and the
            // licensed service is passed so that licence-gated commands are enabled.
            Root = new CompositionRoot(this, _workspaceProvider, (_, _) => this, TestDispatcherProvider.Instance, new LicensedService());
            // The symbol factory exists only once the root is built, while the root needs the
            // provider to be built, so it is handed over afterwards.
            _workspaceProvider.RoslynSymbolFactory = Root.RoslynSymbolFactory;
        }

        public static async Task<RoslynDiagramHost> StartAsync(params (string FilePath, string Text)[] sources)
        {
            var host = new RoslynDiagramHost(sources);
            // The root's start returns the command specifications that ExecuteAsync searches.
            host._commands = await host.Root.StartAsync();
            return host;
        }

        /// <summary>
        /// Value assumes the default diagram exists, which holds once the root has started.
        /// </summary>
        public DiagramDocument Document => Root.DiagramDocumentService.TryGetById(AppDefaults.DiagramId).Value;
        public IDiagramState Diagram => Document.CurrentState;
        public IEnumerable<string> NodeNames => Diagram.Nodes.Select(i => i.Name).OrderBy(i => i);
        /// <summary>
        /// Reads the model entity's state straight from the root's field.
        /// </summary>
        public IRoslynModelState Model => Root._roslynModelEntity.CurrentState;

        /// <summary>
        /// Formats each connector as "Source Stereotype Target", for example "Polygon Inheritance
        /// Shape", sorted.
        /// </summary>
        public IEnumerable<string> Connectors => Diagram.Connectors
            .Select(i => $"{Diagram.GetNode(i.SourceId).Name} {i.Stereotype} {Diagram.GetNode(i.TargetId).Name}").OrderBy(i => i);

        /// <summary>
        /// As Visual Studio does, runs the command only while it is enabled; false when it is not.
        /// </summary>
        public async Task<bool> ExecuteAsync(string commandName, object parameter = null)
        {
            // Single throws if no command, or more than one, has that type name.
            var command = _commands.Single(i => i.CommandType.Name == commandName).Command;
            // The && short-circuits, so a disabled command is never executed and the result is
            // false.
            return await command.IsEnabledAsync() && await command.ExecuteAsync(parameter);
        }

        /// <summary>
        /// Replaces a source file's text, as an edit in Visual Studio changes its workspace.
        /// </summary>
        public void EditSource(string filePath, string text)
        {
            var solution = _workspace.CurrentSolution;
            // Single requires the path to match exactly one document.
            _workspace.TryApplyChanges(solution.WithDocumentText(solution.GetDocumentIdsWithFilePath(filePath).Single(), SourceText.From(text)));
        }

        /// <summary>
        /// Every selected path is reported as a document.
        /// </summary>
        public Task<SolutionItems> GetSelectedSolutionExplorerItemsAsync()
            => Task.FromResult(new SolutionItems(SelectedFilePaths.Select(i => (SolutionItemType.Document, i)).ToList()));

        /// <summary>
        /// Each specification's path is likewise reported as a document, whatever its type.
        /// </summary>
        public Task<SolutionItems> GetSolutionExplorerItemsAsync(IEnumerable<SolutionItemSpecification> solutionItemSpecifications)
            => Task.FromResult(new SolutionItems(solutionItemSpecifications.Select(i => (SolutionItemType.Document, i.Path)).ToList()));

        public Task ShowDiagramWindowAsync() => Task.CompletedTask;
        public Task<bool> IsSolutionFullyLoadedAsync() => Task.FromResult(true);
        public Task UpdateCommandUiAsync() => Task.CompletedTask;
        /// <summary>
        /// Throws NotSupportedException if the program calls it; the members below that throw do
        /// the same.
        /// </summary>
        public Task SetDiagramWindowTitleAsync(string title) => throw new NotSupportedException();
        public Task ShowStatusMonitorWindowAsync() => throw new NotSupportedException();
        public Task RunOnUiThreadWithProgressDialogAsync(string waitMessage, Func<IProgress<ProgressData>, CancellationToken, Task> asyncFunc,
            TimeSpan? delayToShowDialog = null) => throw new NotSupportedException();
        public void RunOnUiThread(Action func) => throw new NotSupportedException();
        public void RunOnUiThread(Func<Task> asyncMethod) => throw new NotSupportedException();
        public Task RunOnUiThreadAsync(Action func) => throw new NotSupportedException();
        /// <summary>
        /// The only dialog with an answer asked here is a confirmation: the user's answer stands in for it.
        /// </summary>
        public Task<T> RunOnUiThreadAsync<T>(Func<T> func)
        {
            // Counts calls so a test can see whether a confirmation was asked.
            ConfirmationCount++;
            // The cast through object only succeeds when T is bool; any other T throws
            // InvalidCastException.
            return Task.FromResult((T)(object)ConfirmationAnswer);
        }

        public Task RunOnUiThreadAsync(Func<Task> asyncMethod) => throw new NotSupportedException();
        public Task<T> RunOnUiThreadAsync<T>(Func<Task<T>> asyncMethod) => throw new NotSupportedException();

        /// <summary>
        /// A fixed viewport, which does not change during a test.
        /// </summary>
        public Rect2D ViewportRect { get; } = new Rect2D(-400, -300, 400, 300);
        /// <summary>
        /// focusFirstNode is ignored; the IDs are only recorded.
        /// </summary>
        public void SelectNodes(IEnumerable<DiagramNodeId> diagramNodeIds, bool focusFirstNode = true) => SelectedNodeIds.AddRange(diagramNodeIds);
        /// <summary>
        /// Following nodes is a no-op here, and the ones below do nothing either.
        /// </summary>
        public void FollowDiagramNodes(IReadOnlyCollection<DiagramNodeId> diagramNodeIds, IDiagramState diagramState) { }
        public void ClearDiagramUi() { }
        public SolutionItemsAndPointDelegateCommand AddSolutionExplorerItemsToDiagram { get; set; }
        public DelegateCommand ClearModel { get; set; }
        public DelegateCommand LoadDiagramCommand { get; set; }
        public DelegateCommand<DiagramNodeId> UpdateDiagramNodeFromSource { get; set; }
        public event Action<bool> NodeDescriptionVisibilityChanged;
        public object DiagramToolControl => null;
        public double ExportedImageMargin => 0;
        public Dpi ImageExportDpi { get; set; }
        public bool AreNodeDescriptionsVisible { get; set; }
        public Task InitializeAsync(IDiagramState diagramState, CancellationToken cancellationToken) => Task.CompletedTask;
        public void Update(DiagramEventBatch diagramEventBatch, CancellationToken cancellationToken) { }

        /// <summary>
        /// Gives the program the test workspace and finds the current symbol at the host's caret.
        /// </summary>
        private sealed class WorkspaceProvider : RoslynWorkspaceProviderBase
        {
            private readonly RoslynDiagramHost _host;
            private readonly Workspace _workspace;

            public WorkspaceProvider(RoslynDiagramHost host, Workspace workspace)
            {
                _host = host;
                _workspace = workspace;
            }

            public override Task<Workspace> GetWorkspaceAsync() => Task.FromResult(_workspace);
            /// <summary>
            /// Uses the base class lookup with the caret as it stands when called.
            /// </summary>
            public override Task<Maybe<RoslynSymbol>> TryGetCurrentRoslynSymbolAsync() => TryGetRoslynSymbolAtAsync(_host.Caret.FilePath, _host.Caret.Line, _host.Caret.Column);
            /// <summary>
            /// Showing source does nothing here.
            /// </summary>
            public override Task ShowSourceAsync(RoslynSymbol roslynSymbol) => Task.CompletedTask;
        }
    }
}
