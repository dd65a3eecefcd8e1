using System.Collections.Generic;
using System.Linq;

namespace Calrara.Fx.Contexts.Scoped
{
    /// <summary>
    /// Asks every registered provider for the parameters; the first provider with a value wins.
    /// Keys are as the providers give them (lower case for the HTTP request provider).
    /// </summary>
    internal class ScopedContextResolver : IScopedContextResolver
    {
        private IEnumerable<IScopedContextProvider> Providers { get; }

        public ScopedContextResolver(IEnumerable<IScopedContextProvider> providers)
        {
            Providers = providers;
        }

        public Dictionary<string, string> GetParamValues(params string[] paramNames)
        {
            var values = new Dictionary<string, string>();
            foreach (var provider in Providers)
            {
                foreach (var param in provider.GetParams(paramNames.ToList()))
                {
                    if (!values.TryGetValue(param.Key, out var value) || value.IsNull())
                        values[param.Key] = param.Value;
                }
            }
            return values;
        }
    }
}
