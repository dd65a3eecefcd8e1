using System.Collections.Generic;

namespace Calrara.Fx.Contexts.Scoped
{
    /// <summary>
    /// Resolves context parameter values for the current scope.
    /// </summary>
    public interface IScopedContextResolver
    {
        /// <summary>
        /// Gets the values of the named parameters, keyed by lower-cased name.
        /// </summary>
        Dictionary<string, string> GetParamValues(params string[] paramNames);
    }
}
