using System.Collections.Generic;

namespace Calrara.Fx.Contexts.Scoped
{
    /// <summary>
    /// Supplies context parameter values from a source such as the current HTTP request.
    /// </summary>
    public interface IScopedContextProvider
    {
        /// <summary>
        /// Gets the values of the named parameters, keyed by lower-cased name.
        /// </summary>
        Dictionary<string, string> GetParams(IReadOnlyList<string> paramNames);

        /// <summary>
        /// Gets the value of one parameter, or null.
        /// </summary>
        string GetParamValue(string paramName);
    }
}
