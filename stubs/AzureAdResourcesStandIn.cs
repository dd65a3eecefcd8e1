// Stand-in for the platform's list of primary directory resources (IAzureAdResources): the
// resources listed in the settings.
using Calrara.Fx.Security;
using Microsoft.Extensions.Options;

namespace Calrara.Fx.Stubs
{
    public class AzureAdResourcesStandIn : IAzureAdResources
    {
        private IOptionsMonitor<StandInSettings> Settings { get; }

        public AzureAdResourcesStandIn(IOptionsMonitor<StandInSettings> settings)
        {
            Settings = settings;
        }

        public IList<string> GetPrimaryResources()
        {
            return Settings.CurrentValue.PrimaryResources.ToList();
        }
    }
}
