using System.Collections.Generic;
using System.Threading.Tasks;
using Calrara.Fx.Models.Features;

namespace Calrara.Fx.NetCore.Features.TargetResolvers
{
    /// <summary>
    /// Resolves the target of a feature from context parameters.
    /// </summary>
    public interface IFeatureTargetResolver
    {
        /// <summary>
        /// The parameters the resolver needs.
        /// </summary>
        List<FeatureParam> GetRequiredParams();

        /// <summary>
        /// Resolves the target from the parameter values.
        /// </summary>
        ValueTask<string> GetFeatureTargetAsync(Dictionary<string, string> requiredParams);
    }
}
