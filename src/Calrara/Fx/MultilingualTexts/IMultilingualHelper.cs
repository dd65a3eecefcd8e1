using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Calrara.Fx.MultilingualTexts
{
    /// <summary>
    /// Reads multilingual values.
    /// </summary>
    public interface IMultilingualHelper
    {
        /// <summary>
        /// Gets the text (language -> text) in the default language of the business profile, or
        /// null.
        /// </summary>
        ValueTask<string> GetDafaultValue(Dictionary<string, string> multilingualValue, Guid businessProfileId);
    }
}
