using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace Calrara.Fx.Utilities
{
    /// <summary>
    /// General helpers.
    /// </summary>
    public static class CommonUtils
    {
        /// <summary>
        /// Lower-case hex MD5 of the value's UTF-8 text. Strings are hashed as they are; other
        /// values (null included) are serialized to JSON first.
        /// </summary>
        public static string CreateMd5Hash(object value)
        {
            var text = value is string stringValue ? stringValue : JsonConvert.SerializeObject(value);
            var hash = MD5.HashData(Encoding.UTF8.GetBytes(text));
            return Convert.ToHexStringLower(hash);
        }
    }
}
