using System.Collections.Generic;
using System.Threading.Tasks;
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

        public ITaskMonitor TaskMonitor { get; }
        public ILicensingService LicensingService { get; }

        public CompositionRoot(IHostUiService hostUiService)
        {
            TaskMonitor = new TaskMonitor();
            LicensingService = new LicenseSpringAdapter(TaskMonitor);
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
            _roslynModelEntity = new RoslynModelEntity(new RoslynModelStateFactory(new RoslynModelConstraintProvider()));
            _roslynModelExtender = new RoslynModelExtender(_roslynModelEntity, _roslynRelationshipFinder, TaskMonitor);
            _roslynModelUpdater = new RoslynModelUpdater(_roslynModelEntity, _roslynRelationshipFinder, _roslynSymbolFactory, TaskMonitor);

            // Most commands are enabled only while licensed, so the host refreshes their states on each change.
            LicensingService.LicensingInfoChanged += _ => _applicationUiService.UpdateUiCommandStatesAsync().FireAndForget();
        }

        /// <summary>
        /// Validates the licence, then creates the commands.
        /// </summary>
        public async Task<IReadOnlyList<CommandSpecification>> StartAsync()
        {
            await LicensingService.ValidateLicensingStateAsync().ConfigureAwait(false);

            return new[]
            {
                new CommandSpecification(ShowDiagramWindowCommandId, new ShowDiagramWindowCommand(LicensingService, _applicationUiService)),
                new CommandSpecification(ShowStatusMonitorWindowCommandId, new ShowStatusMonitorWindowCommand(LicensingService, _applicationUiService)),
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
