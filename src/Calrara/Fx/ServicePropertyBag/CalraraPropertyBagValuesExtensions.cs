using System.Collections.Generic;
using System.Linq;
using Calrara.Fx.Models.JsonTypes.TypedModels;

namespace Calrara.Fx.ServicePropertyBag
{
    /// <summary>
    /// Helpers for property bag values.
    /// </summary>
    public static class CalraraPropertyBagValuesExtensions
    {
        /// <summary>
        /// Gets the first value of type <typeparamref name="TModel"/>, or null.
        /// </summary>
        public static TModel GetModel<TModel>(this IEnumerable<CalraraNamedModel> values) where TModel : CalraraNamedModel
        {
            return values?.OfType<TModel>().FirstOrDefault();
        }
    }
}
