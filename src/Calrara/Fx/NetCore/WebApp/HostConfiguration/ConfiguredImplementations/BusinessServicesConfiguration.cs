using Microsoft.Extensions.DependencyInjection;
using Calrara.Fx.HostConfiguration;
using Calrara.Fx.NetCore.WebApp.Controllers;
using Calrara.Fx.NetCore.WebApp.Services;

namespace Calrara.Fx.NetCore.WebApp.HostConfiguration.ConfiguredImplementations
{
    /// <summary>
    /// Additional configuration used by the host configuration builders
    /// </summary>
    internal class BusinessServicesConfiguration : CalraraHostConfigurationBase
    {
        /// <summary>
        /// The constructor for the configuration
        /// </summary>
        /// <param name="config"></param>
        public BusinessServicesConfiguration(ICalraraWebAppConfiguration config) : base(config)
        { }


        /// <summary>
        /// Used to configure the services to use the <see cref="BusinessServicesConfiguration"/>
        /// </summary>
        public void AddImplementations()
        {
            AddImplementationsInternal(services =>
            {
                // Guards against registering the controller and the audit log service twice when
                // AddImplementations runs more than once.
                Config.RunOneTimeOnly(() =>
                {
                    AddOwnServices(services);
                });
            });
        }

        /// <summary>
        /// Registers the feature controller explicitly so it is found even though it lives in this
        /// library assembly.
        /// </summary>
        private void AddOwnServices(IServiceCollection services)
        {
            ((ICalraraWebAppConfiguration)Config).ManuallyRegisterAssembyControllers().Add<CalraraFeatureController>();

            // Scoped, so one instance serves each request.
            services.AddScoped<IAuditLogPermissionInfoService, AuditLogPermissionInfoHandler>();
        }
    }
}
