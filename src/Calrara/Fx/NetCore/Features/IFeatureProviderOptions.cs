using Calrara.Fx.NetCore.Features.TargetResolvers;

namespace Calrara.Fx.NetCore.Features
{
    /// <summary>
    /// Options for registering feature handlers.
    /// </summary>
    public interface IFeatureProviderOptions
    {
        /// <summary>
        /// Hands in a feature target resolver, which requests then name by its full type name.
        /// </summary>
        IFeatureProviderOptions AddTargetResolver<TResolver>() where TResolver : class, IFeatureTargetResolver;
    }
}
