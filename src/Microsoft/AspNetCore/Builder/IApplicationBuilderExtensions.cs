using Microsoft.AspNetCore.Hosting;
using Calrara.Fx.NetCore.WebApp.HostConfiguration;

namespace Microsoft.AspNetCore.Builder
{
    public static class IApplicationBuilderExtensions
    {
        /// <summary>
        /// The `as` cast followed by `?.` turns this into a no-op when Instance is not the concrete
        /// CalraraWebAppConfiguration type.
        /// </summary>
        public static IApplicationBuilder DoCalraraAppConfigurations(this IApplicationBuilder applicationBuilder, WebHostBuilderContext ctx)
        {
            (CalraraWebAppConfiguration.Instance as CalraraWebAppConfiguration)
                ?.InitializeApplicationBuilder(applicationBuilder, ctx);

            return applicationBuilder;
        }
    }
}
