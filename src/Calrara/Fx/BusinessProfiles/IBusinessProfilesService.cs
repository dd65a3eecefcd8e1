using System;
using System.Threading.Tasks;
using Calrara.Fx.Models.BusinessProfiles;

namespace Calrara.Fx.BusinessProfiles
{
    /// <summary>
    /// Reads business profiles.
    /// </summary>
    public interface IBusinessProfilesService
    {
        /// <summary>
        /// Gets a business profile by id, or null.
        /// </summary>
        ValueTask<BusinessProfile> GetByIdAsync(Guid businessProfileId);
    }
}
