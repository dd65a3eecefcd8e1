using System.Collections.Generic;
using System.Threading.Tasks;

namespace Calrara.Fx.ServicePropertyBag
{
    /// <summary>
    /// A bag of named models stored for the service.
    /// </summary>
    public interface ICalraraPropertyBag<TPropertyBagModel>
    {
        /// <summary>
        /// Gets all values.
        /// </summary>
        ValueTask<IList<TPropertyBagModel>> GetAllValuesAsync();

        /// <summary>
        /// Adds or replaces a value.
        /// </summary>
        ValueTask AddOrUpdateAsync(TPropertyBagModel model);
    }
}
