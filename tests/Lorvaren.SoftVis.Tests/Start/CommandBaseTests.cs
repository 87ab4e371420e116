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
        public async Task IsEnabled_FollowsTheLicence()
        {
            Assert.True(await new ProbeCommand(new FixedLicensingService(LicensingState.ValidTrial), () => true).IsEnabledAsync());
            Assert.False(await new ProbeCommand(new FixedLicensingService(LicensingState.ExpiredTrial), () => true).IsEnabledAsync());
        }

        [Fact]
        public async Task Execute_TurnsErrorsAndCancellationIntoFalse()
        {
            var licensingService = new FixedLicensingService(LicensingState.ValidPermanent);

            Assert.True(await new ProbeCommand(licensingService, () => true).ExecuteAsync());
            Assert.False(await new ProbeCommand(licensingService, () => throw new InvalidOperationException()).ExecuteAsync());
            Assert.False(await new ProbeCommand(licensingService, () => throw new OperationCanceledException()).ExecuteAsync());
        }

        private sealed class ProbeCommand : CommandBase
        {
            private readonly Func<bool> _execute;

            public ProbeCommand(ILicensingService licensingService, Func<bool> execute) : base(licensingService)
            {
                _execute = execute;
            }

            protected override Task<bool> ExecuteCoreAsync(object parameter) => Task.FromResult(_execute());
        }

        private sealed class FixedLicensingService : ILicensingService
        {
            public FixedLicensingService(LicensingState state)
            {
                LicensingInfo = new LicensingInfo(state);
            }

            public LicensingInfo LicensingInfo { get; }
            public event Action<LicensingInfo> LicensingInfoChanged;
            public FeatureLevel GetFeatureLevel() => throw new NotSupportedException();
            public Task ValidateLicensingStateAsync() => throw new NotSupportedException();
            public Task<LicensingInfo> ActivateAsync(string licenseKey) => throw new NotSupportedException();
            public Task<LicensingInfo> StartTrialAsync(string email = null) => throw new NotSupportedException();
        }
    }
}
