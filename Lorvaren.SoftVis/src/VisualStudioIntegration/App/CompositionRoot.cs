/*
 * Builds the extension's object graph by hand and connects it to the host. The constructor creates
 * the task monitor, licensing, the Roslyn symbol and relationship services, the model and diagram
 * entities, the tool window UI and the document service. It then hooks a loaded diagram back to
 * the model, and licence changes to command-state refreshes. StartAsync must follow construction:
 * it validates licensing, registers and starts the single diagram document, wires the window title
 * and the window's own commands, and returns the menu commands paired with their ids. The private
 * async helpers are started fire-and-forget from commands and event handlers, so no caller awaits
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Diagramming.Implementation;
using Lorvaren.SoftVis.Diagramming.Implementation.ModelBased;
using Lorvaren.SoftVis.Diagramming.Implementation.Persistence;
using Lorvaren.SoftVis.Diagramming.Persistence.V1;
using Lorvaren.SoftVis.UI.Wpf.Commands;
using Lorvaren.SoftVis.VisualStudioIntegration.App.Services;
using Lorvaren.SoftVis.VisualStudioIntegration.Diagramming;
using Lorvaren.SoftVis.VisualStudioIntegration.Diagramming.Implementation;
using Lorvaren.SoftVis.VisualStudioIntegration.Diagramming.Implementation.Persistence;
using Lorvaren.SoftVis.VisualStudioIntegration.App.Commands;
using Lorvaren.SoftVis.VisualStudioIntegration.Hosting;
using Lorvaren.SoftVis.VisualStudioIntegration.Licensing;
using Lorvaren.SoftVis.VisualStudioIntegration.Licensing.Implementation;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation.SymbolIdV2;
using Lorvaren.SoftVis.VisualStudioIntegration.UI;
using Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf;
using Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation;
using Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.Panels.About;
using Lorvaren.Util;
using Lorvaren.Util.TaskMonitoring;
using Lorvaren.Util.Threading;
using Lorvaren.Util.UI.Wpf;
using Lorvaren.Util.UI.Wpf.Commands;
using IHostUiService = Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.IHostUiService;

namespace Lorvaren.SoftVis.VisualStudioIntegration.App
{
    /// <summary>
    /// Creates the application's objects with plain constructor calls. The host (the package in Visual Studio)
    /// hands in its services, calls StartAsync and registers the returned commands by their ids.
    /// </summary>
    public sealed class CompositionRoot
    {
        // The command ids of SoftVisPackage.vsct.
        private const int ShowDiagramWindowCommandId = 0x0100;
        /// <summary>
        /// The ids run consecutively from 0x0100 to 0x010B. A command gets registered only if
        /// StartAsync also returns it paired with its id.
        /// </summary>
        private const int ShowStatusMonitorWindowCommandId = 0x0101;
        private const int AddCurrentSymbolToDiagramWithHierarchyCommandId = 0x0102;
        private const int AddSelectedSolutionItemsToDiagramCommandId = 0x0103;
        private const int AddSolutionItemsToDiagramCommandId = 0x0104;
        private const int AddItemsToDiagramCommandId = 0x0105;
        private const int ClearDiagramCommandId = 0x0106;
        private const int ClearModelCommandId = 0x0107;
        private const int PinAllNodesCommandId = 0x0108;
        private const int UnpinAllNodesCommandId = 0x0109;
        private const int CopyToClipboardCommandId = 0x010A;
        private const int ExportImageToFileCommandId = 0x010B;

        /// <summary>
        /// Built in the constructor around the host's UI. The commands, the licensing handlers and
        /// the title updates all show their dialogs, messages and titles through it.
        /// </summary>
        private readonly IApplicationUiService _applicationUiService;

        // The Roslyn model: symbols, the finders of their relationships, and the model that holds them.
        private readonly IRoslynSymbolToModelTranslator _roslynSymbolToModelTranslator;
        private readonly IRoslynSymbolFactory _roslynSymbolFactory;
        /// <summary>
        /// Kept as a field so that the clear-model command in StartAsync receives the same instance
        /// that the related-symbol finder searches with.
        /// </summary>
        private readonly ReferencingSymbolFinder _referenceLocationFinder;
        private readonly RoslynRelationshipFinder _roslynRelationshipFinder;
        /// <summary>
        /// The only field readable from elsewhere in the assembly. Both the presenter and the
        /// backing-model updater change this one model instance.
        /// </summary>
        internal readonly IRoslynModelEntity _roslynModelEntity;

        // The diagram of the Roslyn model, its document, and what the host gives for it.
        private readonly IRoslynWorkspaceProvider _roslynWorkspaceProvider;
        private readonly IDiagramToolUiService _diagramToolUiService;
        private readonly IDispatcherProvider _dispatcherProvider;
        /// <summary>
        /// This one instance is the document's entity, and the presenter, the updater and the pin
        /// commands all act on it.
        /// </summary>
        private readonly IRoslynModelPresenterDiagramEntity _diagramEntity;
        private readonly IRelatedSymbolPresenter _relatedSymbolPresenter;
        /// <summary>
        /// Re-reads diagram nodes' symbols from a solution. It serves both the single-node update
        /// and the linking of a loaded diagram back to the model.
        /// </summary>
        private readonly IDiagramBackingModelUpdater _diagramBackingModelUpdater;

        public ITaskMonitor TaskMonitor { get; }
        public ILicensingService LicensingService { get; }
        /// <summary>
        /// Exposes the private factory; it is the same instance the finders and commands use.
        /// </summary>
        public IRoslynSymbolFactory RoslynSymbolFactory => _roslynSymbolFactory;
        public IDiagramDocumentService DiagramDocumentService { get; }

        /// <summary>
        /// The host hands in its UI, its Roslyn workspace, the diagram window's UI and its UI thread; the licence server
        /// checks the licence.
        /// </summary>
        public CompositionRoot(IHostUiService hostUiService, IRoslynWorkspaceProvider roslynWorkspaceProvider,
            Func<IRoslynModelPresenterDiagramEntity, IAboutPanelViewModel, IDiagramToolUiService> createDiagramToolUi,
            IDispatcherProvider dispatcherProvider)
            : this(hostUiService, roslynWorkspaceProvider, createDiagramToolUi, dispatcherProvider, null)
        {
        }

        /// <summary>
        /// For tests: the given licensing service stands in place of the licence server's.
        /// </summary>
        internal CompositionRoot(IHostUiService hostUiService, IRoslynWorkspaceProvider roslynWorkspaceProvider,
            Func<IRoslynModelPresenterDiagramEntity, IAboutPanelViewModel, IDiagramToolUiService> createDiagramToolUi,
            IDispatcherProvider dispatcherProvider, ILicensingService licensingService)
        {
            // Created first because the licensing service, the model extender and updater, the
            // presenter, the document service and several commands all take it.
            TaskMonitor = new TaskMonitor();
            // The public constructor passes null here, which selects the real licensing adapter
            // sharing this task monitor. A service handed in is used as is.
            LicensingService = licensingService ?? new LicenseSpringAdapter(TaskMonitor);
            _roslynWorkspaceProvider = roslynWorkspaceProvider;
            _dispatcherProvider = dispatcherProvider;
            // One about-panel view model goes both to the application UI service and to the host's
            // tool UI factory below, so both show the same panel object.
            var aboutPanelViewModel = new AboutPanelViewModel();
            // Activating and starting a trial return at once and run asynchronously. Their outcome
            // is reported later through ShowActivationOutcomeAsync.
            _applicationUiService = new ApplicationUiService(hostUiService, aboutPanelViewModel)
            {
                ActivateCommand = new DelegateCommand(() => ActivateWithKeyFromUserAsync().FireAndForget()),
                StartTrialCommand = new DelegateCommand(() => StartTrialAsync().FireAndForget())
            };

            // The trivial-type setting comes from AppDefaults. This translator instance is shared
            // by the id factory, the finders and several commands, so they all translate symbols
            // alike.
            _roslynSymbolToModelTranslator = new RoslynSymbolToModelTranslator { ExcludeTrivialTypes = AppDefaults.ExcludeTrivialTypes };
            // The id-based equality comparer and the symbol finder take this same factory, so
            // symbols are compared by the ids one factory makes.
            var roslynSymbolIdFactory = new RoslynSymbolIdFactoryV2(_roslynSymbolToModelTranslator);
            _roslynSymbolFactory = new RoslynSymbolFactory(roslynSymbolIdFactory);
            _referenceLocationFinder = new ReferencingSymbolFinder();
            var relatedRoslynSymbolFinder = new RelatedRoslynSymbolFinder(_roslynSymbolFactory, _roslynSymbolToModelTranslator,
                new IdBasedSymbolEqualityComparerProvider(roslynSymbolIdFactory, _roslynSymbolToModelTranslator), _referenceLocationFinder);
            _roslynRelationshipFinder = new RoslynRelationshipFinder(relatedRoslynSymbolFinder);
            // One model state factory serves both the model entity and the diagram state factory
            // below, so diagrams are built over model states of the same kind.
            var modelStateFactory = new RoslynModelStateFactory(new RoslynModelConstraintProvider());
            _roslynModelEntity = new RoslynModelEntity(modelStateFactory);
            // The extender and the updater both work on the same model entity and relationship
            // finder, each reporting progress through the task monitor.
            var roslynModelExtender = new RoslynModelExtender(_roslynModelEntity, _roslynRelationshipFinder, TaskMonitor);
            var roslynModelUpdater = new RoslynModelUpdater(_roslynModelEntity, _roslynRelationshipFinder, _roslynSymbolFactory, TaskMonitor);

            // The tuple pairs the node-description visibility property with its default from
            // AppDefaults.
            var diagramStateFactory = new ModelBasedDiagramStateFactory(modelStateFactory, new DefaultDiagramFeatureProvider(), null,
                (DiagramPropertyNames.AreNodeDescriptionsVisibleName, AppDefaults.NodeDescriptionsVisibleByDefault));
            // Each Create call makes a new Roslyn builder. The cast on the entity's builder below
            // holds because the lambda makes only that type.
            var diagramStateBuilderFactory = new DiagramStateBuilderFactory(() => new RoslynModelBasedDiagramStateBuilder(diagramStateFactory));
            // One generator is shared by the shape factory and the document service, so shape ids
            // for the entity and for loaded documents come from the same sequence.
            var diagramShapeIdGenerator = new SequentialDiagramShapeIdGenerator();
            _diagramEntity = new RoslynModelPresenterDiagramEntity((IRoslynModelBasedDiagramStateBuilder)diagramStateBuilderFactory.Create(),
                new RoslynDiagramShapeFactory(diagramShapeIdGenerator, new RoslynModelToDiagramTranslator()));
            // The host's factory receives the entity and the about panel. Its result is the tool
            // UI service, and in StartAsync it is also the document's UI updater.
            _diagramToolUiService = createDiagramToolUi(_diagramEntity, aboutPanelViewModel);
            _relatedSymbolPresenter = new RelatedSymbolPresenter(_roslynModelEntity, _diagramEntity, roslynModelExtender, relatedRoslynSymbolFinder,
                TaskMonitor);
            _diagramBackingModelUpdater = new DiagramBackingModelUpdater(_roslynModelEntity, _diagramEntity, roslynModelUpdater,
                new RoslynSymbolFinder(_roslynSymbolFactory, roslynSymbolIdFactory, _roslynSymbolToModelTranslator), TaskMonitor);

            // Node and connector payloads map to Roslyn-specific DTOs, and states are rebuilt
            // through the same builder factory the entity uses.
            var diagramStateSerializer = new RoslynDiagramStateJsonSerializer(
                new DiagramStateDtoMapper<RoslynDiagramNodeDescriptorDto, RoslynDiagramConnectorDescriptorDto>(diagramStateBuilderFactory,
                    new RoslynDiagramNodePayloadDtoMapper(), new RoslynDiagramConnectorPayloadDtoMapper(), new RoslynDiagramPropertyDtoMapper()));
            // The document service builds states and shape ids with the same factory and generator
            // as the entity, so loaded diagrams are of the kind the entity holds.
            DiagramDocumentService = new DiagramDocumentService(diagramStateBuilderFactory, diagramShapeIdGenerator, diagramStateSerializer, TaskMonitor);
            // A loaded diagram's nodes get their symbols back in the background; a reset or another load cancels it.
            DiagramDocumentService.DiagramLoaded += (_, _) => Task.Run(LinkDiagramToModelAsync).FireAndForget();

            // Most commands are enabled only while licensed, so the host refreshes their states on each change.
            LicensingService.LicensingInfoChanged += _ => _applicationUiService.UpdateUiCommandStatesAsync().FireAndForget();
        }

        /// <summary>
        /// Validates the licence, then creates the commands.
        /// </summary>
        public async Task<IReadOnlyList<CommandSpecification>> StartAsync()
        {
            // Awaited first, so the licence state is known before any command exists. With
            // ConfigureAwait(false), the rest may run off the UI thread.
            await LicensingService.ValidateLicensingStateAsync().ConfigureAwait(false);

            // The commands look the diagram document up when they are created.
            var diagramDocument = new DiagramDocument(AppDefaults.DiagramId, _diagramEntity, _diagramToolUiService, _diagramToolUiService, _dispatcherProvider);
            // Registered under AppDefaults.DiagramId before any command is created, since the
            // commands look the document up at creation.
            DiagramDocumentService.Add(diagramDocument);
            // The window's title names the diagram's file and ends with * while there are unsaved changes.
            void UpdateDiagramWindowTitle() => _applicationUiService.UpdateDiagramWindowTitleAsync("Lorvaren SoftVis"
                + (diagramDocument.Filename == null ? "" : " - " + Path.GetFileName(diagramDocument.Filename)) + (diagramDocument.IsDirty ? "*" : "")).FireAndForget();
            // Each of these three events recomputes the whole title. For example, Filename ending
            // in a.json with unsaved changes gives the product name plus " - a.json*". No file and
            // no changes gives just the product name.
            DiagramDocumentService.IsDirtyChanged += (_, _) => UpdateDiagramWindowTitle();
            DiagramDocumentService.DiagramReset += _ => UpdateDiagramWindowTitle();
            DiagramDocumentService.DiagramLoaded += (_, _) => UpdateDiagramWindowTitle();
            // Awaited before the commands are created, so the window and layout are brought up to
            // the current state first.
            await diagramDocument.StartAsync().ConfigureAwait(false);

            // Held in a variable because the same instance serves both the window's drop handler
            // and the menu list returned below.
            var addSolutionItemsToDiagramCommand = new AddSolutionItemsToDiagramCommand(LicensingService,
                _roslynWorkspaceProvider, _diagramBackingModelUpdater, _roslynSymbolToModelTranslator, DiagramDocumentService, _relatedSymbolPresenter,
                _applicationUiService, _roslynSymbolFactory, TaskMonitor);
            // Like the add command, it is shared between the window's ClearModel command and the
            // menu list.
            var clearModelCommand = new ClearModelCommand(LicensingService, _roslynModelEntity, _roslynRelationshipFinder, _referenceLocationFinder, TaskMonitor);

            // What the user does in the diagram window: drop solution items, clear the model, load a diagram file,
            // update a node from its source.
            _diagramToolUiService.AddSolutionExplorerItemsToDiagram = new SolutionItemsAndPointDelegateCommand((solutionItems, point) =>
                ExecuteIfEnabledAsync(addSolutionItemsToDiagramCommand, new AddSolutionItemsToDiagramCommandParameters(solutionItems, point)).FireAndForget());
            // Window gestures go through ExecuteIfEnabledAsync, so a command disabled by licensing
            // does nothing when triggered from the window.
            _diagramToolUiService.ClearModel = new DelegateCommand(() => ExecuteIfEnabledAsync(clearModelCommand).FireAndForget());
            // Loading a file and updating a node call their helpers directly, without an enabled
            // check.
            _diagramToolUiService.LoadDiagramCommand = new DelegateCommand(() => LoadDiagramFromFileAsync().FireAndForget());
            _diagramToolUiService.UpdateDiagramNodeFromSource = new DelegateCommand<DiagramNodeId>(i => UpdateDiagramNodeFromSourceAsync(i).FireAndForget());

            // Twelve specifications, one for each id constant, and the host registers each command
            // under its id.
            return new[]
            {
                new CommandSpecification(ShowDiagramWindowCommandId, new ShowDiagramWindowCommand(LicensingService, _applicationUiService)),
                new CommandSpecification(ShowStatusMonitorWindowCommandId, new ShowStatusMonitorWindowCommand(LicensingService, _applicationUiService)),
                new CommandSpecification(AddCurrentSymbolToDiagramWithHierarchyCommandId, new AddCurrentSymbolToDiagramWithHierarchyCommand(LicensingService,
                    _roslynWorkspaceProvider, _diagramBackingModelUpdater, _roslynSymbolToModelTranslator, DiagramDocumentService, _relatedSymbolPresenter,
                    _applicationUiService, _roslynSymbolFactory)),
                new CommandSpecification(AddSelectedSolutionItemsToDiagramCommandId, new AddSelectedSolutionItemsToDiagramCommand(LicensingService,
                    _roslynWorkspaceProvider, _diagramBackingModelUpdater, _roslynSymbolToModelTranslator, DiagramDocumentService, _relatedSymbolPresenter,
                    _applicationUiService, _roslynSymbolFactory, TaskMonitor)),
                new CommandSpecification(AddSolutionItemsToDiagramCommandId, addSolutionItemsToDiagramCommand),
                new CommandSpecification(AddItemsToDiagramCommandId,
                    new AddItemsToDiagramCommand(LicensingService, DiagramDocumentService, _diagramEntity, _applicationUiService)),
                new CommandSpecification(ClearDiagramCommandId, new ClearDiagramCommand(LicensingService, _applicationUiService, DiagramDocumentService)),
                new CommandSpecification(ClearModelCommandId, clearModelCommand),
                new CommandSpecification(PinAllNodesCommandId, new PinAllNodesCommand(LicensingService, new PinAllNodesUiCommand(_diagramEntity))),
                new CommandSpecification(UnpinAllNodesCommandId, new UnpinAllNodesCommand(LicensingService, new UnpinAllNodesUiCommand(_diagramEntity))),
                new CommandSpecification(CopyToClipboardCommandId, new CopyToClipboardCommand(LicensingService, DiagramDocumentService, _applicationUiService)),
                new CommandSpecification(ExportImageToFileCommandId, new ExportImageToFileCommand(LicensingService, DiagramDocumentService, _applicationUiService))
            };
        }

        /// <summary>
        /// As a menu does, runs a command only while it is enabled (e.g. licensed).
        /// </summary>
        private static async Task ExecuteIfEnabledAsync(CommandBase command, object parameter = null)
        {
            // A disabled command is skipped without any message. The parameter defaults to null
            // for commands that take none.
            if (await command.IsEnabledAsync().ConfigureAwait(false))
                await command.ExecuteAsync(parameter).ConfigureAwait(false);
        }

        /// <summary>
        /// Loads into the single document under AppDefaults.DiagramId. The DiagramLoaded handlers
        /// attached in this class then relink the model and retitle the window when the service
        /// raises that event.
        /// </summary>
        private async Task LoadDiagramFromFileAsync()
        {
            var filename = await _applicationUiService.SelectFilenameForOpeningAsync("Load Diagram", "Diagram Files (*.json)|*.json", "json").ConfigureAwait(false);
            // A cancelled or empty selection, whether null, empty or whitespace, ends here without
            // touching the diagram.
            if (string.IsNullOrWhiteSpace(filename))
                return;

            await DiagramDocumentService.LoadDiagramAsync(AppDefaults.DiagramId, filename).ConfigureAwait(false);
        }

        /// <summary>
        /// Updates only the one node, against the diagram state read when the helper runs and the
        /// workspace's current solution.
        /// </summary>
        private async Task UpdateDiagramNodeFromSourceAsync(DiagramNodeId diagramNodeId)
        {
            var workspace = await _roslynWorkspaceProvider.GetWorkspaceAsync().ConfigureAwait(false);
            // The cast relies on the entity having been built with the Roslyn state builder in the
            // constructor.
            await _diagramBackingModelUpdater.UpdateNodesAsync(new[] { diagramNodeId }, _diagramEntity.CurrentState.CastTo<IRoslynModelBasedDiagramState>(),
                workspace.CurrentSolution).ConfigureAwait(false);
        }

        /// <summary>
        /// Run through Task.Run from the DiagramLoaded handler, so it executes on a pool thread.
        /// </summary>
        private async Task LinkDiagramToModelAsync()
        {
            var workspace = await _roslynWorkspaceProvider.GetWorkspaceAsync().ConfigureAwait(false);
            // Reads the entity's state when it runs, so any change made between the load and this
            // point is included in what gets linked.
            await _diagramBackingModelUpdater.LinkToModelAsync(_diagramEntity.CurrentState.CastTo<IRoslynModelBasedDiagramState>(),
                workspace.CurrentSolution).ConfigureAwait(false);
        }

        /// <summary>
        /// Asks the user for a key and tries to activate with it, then reports the result.
        /// </summary>
        private async Task ActivateWithKeyFromUserAsync()
        {
            var licenseKey = await _applicationUiService.GetLicenseKeyFromUserAsync().ConfigureAwait(false);
            // A null key means the user gave none, so nothing is activated and no message is
            // shown.
            if (licenseKey == null)
                return;

            await ShowActivationOutcomeAsync(await LicensingService.ActivateAsync(licenseKey).ConfigureAwait(false)).ConfigureAwait(false);
        }

        /// <summary>
        /// Starts a trial without asking for a key and reports the result the same way activation
        /// does.
        /// </summary>
        private async Task StartTrialAsync()
        {
            await ShowActivationOutcomeAsync(await LicensingService.StartTrialAsync().ConfigureAwait(false)).ConfigureAwait(false);
        }

        private Task ShowActivationOutcomeAsync(LicensingInfo licensingInfo)
        {
            // The message box is an error box exactly when the returned info is unlicensed; for
            // example, a refused activation with IsLicensed false gives isError true.
            return _applicationUiService.ShowMessageBoxAsync(licensingInfo.ToActivationOutcomeMessage(), isError: !licensingInfo.IsLicensed);
        }
    }
}
