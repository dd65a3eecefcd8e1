/*
 * Looks up a multilingual value's text in a business profile's default language, fetching the
 * profile from the business profiles service on every call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Calrara.Fx.BusinessProfiles;

namespace Calrara.Fx.MultilingualTexts
{
    /// <summary>
    /// Reads multilingual values (language -> text) in a business profile's default language.
    /// </summary>
    public class MultilingualHelper : IMultilingualHelper
    {
        private IBusinessProfilesService BusinessProfilesService { get; }

        public MultilingualHelper(IBusinessProfilesService businessProfilesService)
        {
            BusinessProfilesService = businessProfilesService;
        }

        public async ValueTask<string> GetDafaultValue(Dictionary<string, string> multilingualValue, Guid businessProfileId)
        {
            var language = (await BusinessProfilesService.GetByIdAsync(businessProfileId))?.DefaultLanguage;
            // A missing profile, language, map or key gives null, and no other language is tried;
            // e.g. default "de" with {"en":"Hi","de":"Hallo"} gives "Hallo".
            return language != null && multilingualValue != null && multilingualValue.TryGetValue(language, out var text) ? text : null;
        }
    }
}
