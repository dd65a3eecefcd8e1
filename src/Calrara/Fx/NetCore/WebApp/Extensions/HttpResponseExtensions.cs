/*
 * Sets Cache-Control on an HTTP response by comparing an MD5 hash of the result object with a hash
 * sent by the client. The stored hash is kept in a property model that is read from and written
 * back to the supplied property bag, so the bag keeps the latest result hash between requests.
 * When the client hash matches, the response gets a public one-year cache header; in every other
 * case it gets no-cache.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;
using Calrara.Fx.Models.JsonTypes.TypedModels;
using Calrara.Fx.ServicePropertyBag;
using Calrara.Fx.Utilities;
using System;
using System.Threading.Tasks;

namespace Calrara.Fx.NetCore.WebApp.Extensions
{
    /// <summary>
    /// Controller extensions
    /// </summary>
    public static class HttpResponseExtensions
    {
        /// <summary>
        /// Handles cache headers for the response based on the hash of the objec
        /// </summary>
        /// <param name="response"></param>
        /// <param name="propertyBag"></param>
        /// <param name="result"></param>
        /// <param name="clientHash"></param>
        /// <typeparam name="PropertyBagModel"></typeparam>
        /// <typeparam name="PropertyModel"></typeparam>
        /// <returns></returns>
        public static async ValueTask CacheResponse<PropertyBagModel, PropertyModel>(
            this HttpResponse response,
            ICalraraPropertyBag<PropertyBagModel> propertyBag,
            object result,
            string clientHash)
            where PropertyBagModel : CalraraNamedModel, new()
            where PropertyModel : PropertyBagModel, ICalraraPropertyContentHashModel, new()
        {
            // The hash comes from CommonUtils.CreateMd5Hash of the result object, so the same
            // result yields the same hash.
            string newHash = CommonUtils.CreateMd5Hash(result);
            var values = await propertyBag.GetAllValuesAsync();

            var apiProperty = values.GetModel<PropertyModel>();
            // When the bag has no model of this type yet, a new one is created so that the hash
            // can be stored for the first time.
            if (apiProperty.IsNull())
            {
                apiProperty = new PropertyModel();
            }

            // The bag is written only when the hash has changed, so an unchanged result costs no
            // store call.
            if (apiProperty.ResultHash != newHash)
            {
                apiProperty.ResultHash = newHash;
                await propertyBag.AddOrUpdateAsync(apiProperty);
            }

            // The stored hash now equals newHash. For example, a client that sends the hash of an
            // earlier result gets no-cache and must fetch again.
            if (clientHash.IsNull() || clientHash != apiProperty.ResultHash)
            {
                response.GetTypedHeaders().CacheControl = new CacheControlHeaderValue()
                {
                    NoCache = true
                };
            }
            else
            {
                // 31536000 seconds is 365 days.
                response.GetTypedHeaders().CacheControl = new CacheControlHeaderValue()
                {
                    Public = true,
                    MaxAge = TimeSpan.FromSeconds(31536000)
                };
            }
        }
    }
}
