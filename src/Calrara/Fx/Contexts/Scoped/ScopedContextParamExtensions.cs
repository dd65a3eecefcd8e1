using System.Collections.Generic;

namespace Calrara.Fx.Contexts.Scoped
{
    /// <summary>
    /// Helpers for context parameter dictionaries.
    /// </summary>
    public static class ScopedContextParamExtensions
    {
        /// <summary>
        /// Looks the parameter up by its lower-cased name, matching the keys built by the
        /// providers. Returns null when the dictionary or the parameter is missing.
        /// </summary>
        public static string GetContextParamStringValue(this Dictionary<string, string> contextParams, string paramName)
        {
            if (contextParams == null || paramName == null)
            {
                return null;
            }

            return contextParams.TryGetValue(paramName.ToLower(), out var value) ? value : null;
        }
    }
}
