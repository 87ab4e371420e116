using System.Threading.Tasks;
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
    }
}
