using System;
using System.Threading.Tasks;

namespace Calrara.Fx.MultilingualTexts
{
    /// <summary>
    /// Reads multilingual values.
    /// </summary>
    public interface IMultilingualHelper
    {
        /// <summary>
        /// Gets the value in the default language of the business profile.
        /// </summary>
        ValueTask<string> GetDafaultValue(object multilingualValue, Guid businessProfileId);
    }
}
