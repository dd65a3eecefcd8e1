using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Calrara.Fx.NetCore.WebApp.HostConfiguration;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class IMvcBuilderExtensions
    {
        /// <summary>
        /// The ControllerFilter feature provider is added before the shared configuration
        /// initializes the MVC builder. The null-forgiving cast throws if Instance is not the
        /// concrete CalraraWebAppConfiguration.
        /// </summary>
        public static IMvcBuilder DoCalraraMvcConfigurations(this IMvcBuilder mvcBuilder)
        {
            mvcBuilder.ConfigureApplicationPartManager(apm =>
            {
                apm.FeatureProviders.Add(new ControllerFilter());
            });

            (CalraraWebAppConfiguration.Instance as CalraraWebAppConfiguration)!
                .InitializeMvcBuilder(mvcBuilder);

            return mvcBuilder;
        }
    }
}
