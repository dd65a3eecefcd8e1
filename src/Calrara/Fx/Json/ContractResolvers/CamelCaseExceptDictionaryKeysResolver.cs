using Newtonsoft.Json.Serialization;

namespace Calrara.Fx.Json.ContractResolvers
{
    /// <summary>
    /// Camel-cases property names but keeps dictionary keys as they are.
    /// </summary>
    public class CamelCaseExceptDictionaryKeysResolver : DefaultContractResolver
    {
        /// <summary>
        /// Creates the resolver with its camel-case naming strategy.
        /// </summary>
        public CamelCaseExceptDictionaryKeysResolver()
        {
            this.NamingStrategy = new CamelCaseNamingStrategy
            {
                ProcessDictionaryKeys = false,
                OverrideSpecifiedNames = true
            };
        }
    }
}
