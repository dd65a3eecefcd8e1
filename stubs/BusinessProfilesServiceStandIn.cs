// Stand-in for the platform's business profile registry (IBusinessProfilesService): serves the
// profiles listed in the settings.
using Calrara.Fx.BusinessProfiles;
using Calrara.Fx.Models.BusinessProfiles;
using Microsoft.Extensions.Options;

namespace Calrara.Fx.Stubs
{
    public class BusinessProfilesServiceStandIn : IBusinessProfilesService
    {
        private IOptionsMonitor<StandInSettings> Settings { get; }

        public BusinessProfilesServiceStandIn(IOptionsMonitor<StandInSettings> settings)
        {
            Settings = settings;
        }

        public ValueTask<BusinessProfile> GetByIdAsync(Guid businessProfileId)
        {
            return ValueTask.FromResult(Settings.CurrentValue.BusinessProfiles.FirstOrDefault(p => p.Id == businessProfileId));
        }
    }
}
