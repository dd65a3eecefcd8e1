using Calrara.Fx.Contexts.Scoped;
using Calrara.Fx.Models.Features;
using Calrara.Fx.NetCore.Features.TargetResolvers;

namespace Calrara.Fx.Example
{
    /// <summary>
    /// The example's feature target resolver: the target is "{SiteId}/{Language}", both taken from
    /// the request (query, context cookie or header).
    /// </summary>
    public class SiteFeatureTargetResolver : IFeatureTargetResolver
    {
        public List<FeatureParam> GetRequiredParams()
        {
            return new List<FeatureParam> { new FeatureParam { Name = "SiteId" }, new FeatureParam { Name = "Language" } };
        }

        public ValueTask<string> GetFeatureTargetAsync(Dictionary<string, string> requiredParams)
        {
            return ValueTask.FromResult($"{requiredParams.GetContextParamStringValue("SiteId")}/{requiredParams.GetContextParamStringValue("Language")}");
        }
    }
}
