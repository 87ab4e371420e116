using System.Collections.Generic;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Diagramming.Implementation;
using Lorvaren.SoftVis.Diagramming.Implementation.ModelBased;
using Lorvaren.SoftVis.Diagramming.Implementation.Persistence;
using Lorvaren.SoftVis.Diagramming.Persistence.V1;
using Lorvaren.SoftVis.UI.Wpf.ViewModels.Updaters;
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
        private const int ShowStatusMonitorWindowCommandId = 0x0101;
        private const int AddCurrentSymbolToDiagramWithHierarchyCommandId = 0x0102;
        private const int AddSelectedSolutionItemsToDiagramCommandId = 0x0103;
        private const int AddSolutionItemsToDiagramCommandId = 0x0104;
        private const int AddItemsToDiagramCommandId = 0x0105;
        private const int ClearModelCommandId = 0x0107;

        private readonly IApplicationUiService _applicationUiService;

        // The Roslyn model: symbols, the finders of their relationships, and the model that holds them.
        private readonly IRoslynSymbolToModelTranslator _roslynSymbolToModelTranslator;
        private readonly IRoslynSymbolFactory _roslynSymbolFactory;
        private readonly ReferencingSymbolFinder _referenceLocationFinder;
        private readonly IRelatedRoslynSymbolFinder _relatedRoslynSymbolFinder;
        private readonly RoslynRelationshipFinder _roslynRelationshipFinder;
        private readonly IRoslynModelEntity _roslynModelEntity;
        private readonly IRoslynModelExtender _roslynModelExtender;
        private readonly IRoslynModelUpdater _roslynModelUpdater;

        // The diagram of the Roslyn model, its document, and what the host gives for it.
        private readonly IRoslynWorkspaceProvider _roslynWorkspaceProvider;
        private readonly IDiagramToolUiService _diagramToolUiService;
        private readonly IDiagramUiUpdater _diagramUiUpdater;
        private readonly IDispatcherProvider _dispatcherProvider;
        private readonly IRoslynModelPresenterDiagramEntity _diagramEntity;
        private readonly IRelatedSymbolPresenter _relatedSymbolPresenter;
        private readonly IDiagramBackingModelUpdater _diagramBackingModelUpdater;

        public ITaskMonitor TaskMonitor { get; }
        public ILicensingService LicensingService { get; }
        public IRoslynSymbolFactory RoslynSymbolFactory => _roslynSymbolFactory;
        public IDiagramDocumentService DiagramDocumentService { get; }

        /// <summary>
        /// The host hands in its UI, its Roslyn workspace, the diagram window's UI and its UI thread; a licensing service is given
        /// only in place of the licence server's.
        /// </summary>
        public CompositionRoot(IHostUiService hostUiService, IRoslynWorkspaceProvider roslynWorkspaceProvider,
            IDiagramToolUiService diagramToolUiService, IDiagramUiUpdater diagramUiUpdater, IDispatcherProvider dispatcherProvider,
            ILicensingService licensingService = null)
        {
            TaskMonitor = new TaskMonitor();
            LicensingService = licensingService ?? new LicenseSpringAdapter(TaskMonitor);
            _roslynWorkspaceProvider = roslynWorkspaceProvider;
            _diagramToolUiService = diagramToolUiService;
            _diagramUiUpdater = diagramUiUpdater;
            _dispatcherProvider = dispatcherProvider;
            _applicationUiService = new ApplicationUiService(hostUiService, new AboutPanelViewModel())
            {
                ActivateCommand = new DelegateCommand(() => ActivateWithKeyFromUserAsync().FireAndForget()),
                StartTrialCommand = new DelegateCommand(() => StartTrialAsync().FireAndForget())
            };

            _roslynSymbolToModelTranslator = new RoslynSymbolToModelTranslator { ExcludeTrivialTypes = AppDefaults.ExcludeTrivialTypes };
            var roslynSymbolIdFactory = new RoslynSymbolIdFactoryV2(_roslynSymbolToModelTranslator);
            _roslynSymbolFactory = new RoslynSymbolFactory(roslynSymbolIdFactory);
            _referenceLocationFinder = new ReferencingSymbolFinder();
            _relatedRoslynSymbolFinder = new RelatedRoslynSymbolFinder(_roslynSymbolFactory, _roslynSymbolToModelTranslator,
                new IdBasedSymbolEqualityComparerProvider(roslynSymbolIdFactory, _roslynSymbolToModelTranslator), _referenceLocationFinder);
            _roslynRelationshipFinder = new RoslynRelationshipFinder(_relatedRoslynSymbolFinder);
            var modelStateFactory = new RoslynModelStateFactory(new RoslynModelConstraintProvider());
            _roslynModelEntity = new RoslynModelEntity(modelStateFactory);
            _roslynModelExtender = new RoslynModelExtender(_roslynModelEntity, _roslynRelationshipFinder, TaskMonitor);
            _roslynModelUpdater = new RoslynModelUpdater(_roslynModelEntity, _roslynRelationshipFinder, _roslynSymbolFactory, TaskMonitor);

            var diagramStateFactory = new ModelBasedDiagramStateFactory(modelStateFactory, new DefaultDiagramFeatureProvider(), null,
                (DiagramPropertyNames.AreNodeDescriptionsVisibleName, AppDefaults.NodeDescriptionsVisibleByDefault));
            var diagramStateBuilderFactory = new DiagramStateBuilderFactory(() => new RoslynModelBasedDiagramStateBuilder(diagramStateFactory));
            var diagramShapeIdGenerator = new SequentialDiagramShapeIdGenerator();
            _diagramEntity = new RoslynModelPresenterDiagramEntity((IRoslynModelBasedDiagramStateBuilder)diagramStateBuilderFactory.Create(),
                new RoslynDiagramShapeFactory(diagramShapeIdGenerator, new RoslynModelToDiagramTranslator()));
            _relatedSymbolPresenter = new RelatedSymbolPresenter(_roslynModelEntity, _diagramEntity, _roslynModelExtender, _relatedRoslynSymbolFinder,
                TaskMonitor);
            _diagramBackingModelUpdater = new DiagramBackingModelUpdater(_roslynModelEntity, _roslynModelUpdater,
                new RoslynSymbolFinder(_roslynSymbolFactory, roslynSymbolIdFactory, _roslynSymbolToModelTranslator));

            var diagramStateSerializer = new RoslynDiagramStateJsonSerializer(
                new DiagramStateDtoMapper<RoslynDiagramNodeDescriptorDto, RoslynDiagramConnectorDescriptorDto>(diagramStateBuilderFactory,
                    new RoslynDiagramNodePayloadDtoMapper(), new RoslynDiagramConnectorPayloadDtoMapper(), new RoslynDiagramPropertyDtoMapper()));
            DiagramDocumentService = new DiagramDocumentService(diagramStateBuilderFactory, diagramShapeIdGenerator, diagramStateSerializer, TaskMonitor);

            // Most commands are enabled only while licensed, so the host refreshes their states on each change.
            LicensingService.LicensingInfoChanged += _ => _applicationUiService.UpdateUiCommandStatesAsync().FireAndForget();
        }

        /// <summary>
        /// Validates the licence, then creates the commands.
        /// </summary>
        public async Task<IReadOnlyList<CommandSpecification>> StartAsync()
        {
            await LicensingService.ValidateLicensingStateAsync().ConfigureAwait(false);

            // The commands look the diagram document up when they are created.
            var diagramDocument = new DiagramDocument(AppDefaults.DiagramId, _diagramEntity, _diagramToolUiService, _diagramUiUpdater, _dispatcherProvider);
            DiagramDocumentService.Add(diagramDocument);
            await diagramDocument.StartAsync().ConfigureAwait(false);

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
                new CommandSpecification(AddSolutionItemsToDiagramCommandId, new AddSolutionItemsToDiagramCommand(LicensingService,
                    _roslynWorkspaceProvider, _diagramBackingModelUpdater, _roslynSymbolToModelTranslator, DiagramDocumentService, _relatedSymbolPresenter,
                    _applicationUiService, _roslynSymbolFactory, TaskMonitor)),
                new CommandSpecification(AddItemsToDiagramCommandId,
                    new AddItemsToDiagramCommand(LicensingService, DiagramDocumentService, _diagramEntity, _applicationUiService)),
                new CommandSpecification(ClearModelCommandId,
                    new ClearModelCommand(LicensingService, _roslynModelEntity, _roslynRelationshipFinder, _referenceLocationFinder, TaskMonitor))
            };
        }

        private async Task ActivateWithKeyFromUserAsync()
        {
            var licenseKey = await _applicationUiService.GetLicenseKeyFromUserAsync().ConfigureAwait(false);
            if (licenseKey == null)
                return;

            await ShowActivationOutcomeAsync(await LicensingService.ActivateAsync(licenseKey).ConfigureAwait(false)).ConfigureAwait(false);
        }

        private async Task StartTrialAsync()
        {
            await ShowActivationOutcomeAsync(await LicensingService.StartTrialAsync().ConfigureAwait(false)).ConfigureAwait(false);
        }

        private Task ShowActivationOutcomeAsync(LicensingInfo licensingInfo)
        {
            return _applicationUiService.ShowMessageBoxAsync(licensingInfo.ToActivationOutcomeMessage(), isError: !licensingInfo.IsLicensed);
        }
    }
}
