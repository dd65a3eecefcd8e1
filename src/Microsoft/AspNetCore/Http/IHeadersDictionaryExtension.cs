/*
 * Reads and writes ETag values on a header dictionary.
 */
using System.Diagnostics.CodeAnalysis;

namespace Microsoft.AspNetCore.Http
{
    public static class IHeadersDictionaryExtension
    {
        public static void Etag(this IHeaderDictionary headers, string value)
        {
            // Overwrites any existing Etag header value.
            headers["Etag"] = value;
        }

        /// <summary>
        /// Return prev header etag value
        /// </summary>
        /// <param name="headers"></param>
        /// <returns></returns>
        public static string Etag(this IHeaderDictionary headers)
        {
            string headerEtag = string.Empty;
            var etagIfNoneMatch = headers["If-None-Match"];
            // A non-empty If-None-Match wins. Otherwise the value comes from GetPropertyValue on
            // the dictionary with the name HeaderETag, and is an empty string when that result is
            // null.
            if (!string.IsNullOrEmpty(etagIfNoneMatch.ToString()))
            {
                headerEtag = etagIfNoneMatch.ToString();
            }
            else
            {
                var etagHeaderETag = headers.GetPropertyValue("HeaderETag");
                headerEtag = etagHeaderETag.IsNotNull() ? etagHeaderETag.ToString() : string.Empty;
            }
            return headerEtag;
        }
    }
}
