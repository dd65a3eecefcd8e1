namespace Calrara.Fx.NetCore.Features.TargetResolvers
{
    /// <summary>
    /// Creates feature target resolvers by type name.
    /// </summary>
    public interface IFeatureTargetResolverFactory
    {
        /// <summary>
        /// Creates the resolver of the given type, or null when the type is unknown.
        /// </summary>
        IFeatureTargetResolver CreateTargetResolver(string targetResolverType);
    }
}
