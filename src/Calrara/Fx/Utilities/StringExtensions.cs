using System;

namespace Calrara.Fx.Utilities
{
    /// <summary>
    /// String helpers.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// True when the value starts with a GUID in its 36-character form, e.g.
        /// "&lt;guid&gt;.min" or "&lt;guid&gt;_x"; the GUID is returned in <paramref name="prefixGuid"/>.
        /// </summary>
        public static bool TryGetPrefixGuid(this string value, out Guid prefixGuid)
        {
            prefixGuid = Guid.Empty;
            if (value == null || value.Length < 36)
            {
                return false;
            }

            return Guid.TryParseExact(value.AsSpan(0, 36), "D", out prefixGuid);
        }

        /// <summary>
        /// Lower-case hex MD5 of the string's UTF-8 bytes; same as CommonUtils.CreateMd5Hash.
        /// </summary>
        public static string CreateMd5Hash(this string value)
        {
            return CommonUtils.CreateMd5Hash(value);
        }
    }
}
