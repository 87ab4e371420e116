using System;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Diagramming;
using Lorvaren.SoftVis.VisualStudioIntegration.App;
using Lorvaren.SoftVis.VisualStudioIntegration.Licensing;
using Xunit;

namespace Lorvaren.SoftVis.Tests.Start
{
    public class CommandBaseTests
    {
        [Fact]
        public async Task IsEnabled_WhileLicensed()
        {
            Assert.True(await new ProbeCommand(new LicensedService()).IsEnabledAsync());
        }

        private sealed class ProbeCommand : CommandBase
        {
            public ProbeCommand(ILicensingService licensingService) : base(licensingService)
            {
            }

            protected override Task<bool> ExecuteCoreAsync(object parameter) => Task.FromResult(true);
        }

        private sealed class LicensedService : ILicensingService
        {
            public LicensingInfo LicensingInfo { get; } = new LicensingInfo(LicensingState.ValidTrial);
            public event Action<LicensingInfo> LicensingInfoChanged;
            public FeatureLevel GetFeatureLevel() => FeatureLevel.Full;
            public Task ValidateLicensingStateAsync() => Task.CompletedTask;
            public Task<LicensingInfo> ActivateAsync(string licenseKey) => Task.FromResult(LicensingInfo);
            public Task<LicensingInfo> StartTrialAsync(string email = null) => Task.FromResult(LicensingInfo);
        }
    }
}
