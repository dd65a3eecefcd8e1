using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrara.Fx.NetCore.Features.TargetResolvers
{
    /// <summary>
    /// Creates a resolver from the request's services: a handed-in type matched by its full or
    /// assembly-qualified name, else a resolver type that the assembly-qualified name names.
    /// </summary>
    internal class FeatureTargetResolverFactory : IFeatureTargetResolverFactory
    {
        private IServiceProvider ServiceProvider { get; }
        private IEnumerable<FeatureProviderOptions> Options { get; }

        public FeatureTargetResolverFactory(IServiceProvider serviceProvider, IEnumerable<FeatureProviderOptions> options)
        {
            ServiceProvider = serviceProvider;
            Options = options;
        }

        public IFeatureTargetResolver CreateTargetResolver(string targetResolverType)
        {
            if (targetResolverType.IsNull())
                return null;
            var type = Options.SelectMany(o => o.TargetResolverTypes)
                .FirstOrDefault(t => t.FullName == targetResolverType || t.AssemblyQualifiedName == targetResolverType)
                ?? Type.GetType(targetResolverType, false);
            if (type == null || type.IsAbstract || !typeof(IFeatureTargetResolver).IsAssignableFrom(type))
                return null;
            return (IFeatureTargetResolver)ActivatorUtilities.CreateInstance(ServiceProvider, type);
        }
    }
}
