// Stand-in for the platform's app registry (IAppService): serves the app instances listed in the
// settings.
using Calrara.Fx.Apps;
using Calrara.Fx.Models.Apps;
using Microsoft.Extensions.Options;

namespace Calrara.Fx.Stubs
{
    public class AppServiceStandIn : IAppService
    {
        private IOptionsMonitor<StandInSettings> Settings { get; }

        public AppServiceStandIn(IOptionsMonitor<StandInSettings> settings)
        {
            Settings = settings;
        }

        public ValueTask<AppInstance> GetAppInstanceByIdAsync(Guid appInstanceId)
        {
            return ValueTask.FromResult(Settings.CurrentValue.AppInstances.FirstOrDefault(a => a.Id == appInstanceId));
        }
    }
}
