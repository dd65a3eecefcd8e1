/*
 * Collects resolver types in call order. FeatureTargetResolverFactory searches these lists first,
 * matching by full or assembly-qualified name, and the first match wins.
 */
using Calrara.Fx.NetCore.Features.TargetResolvers;
using System;
using System.Collections.Generic;

namespace Calrara.Fx.NetCore.Features
{
    /// <summary>
    /// The feature target resolver types handed in through AddFeatureHandlers.
    /// </summary>
    internal class FeatureProviderOptions : IFeatureProviderOptions
    {
        public List<Type> TargetResolverTypes { get; } = new List<Type>();

        public IFeatureProviderOptions AddTargetResolver<TResolver>() where TResolver : class, IFeatureTargetResolver
        {
            TargetResolverTypes.Add(typeof(TResolver));
            // Returns itself so that calls can be chained.
            return this;
        }
    }
}
