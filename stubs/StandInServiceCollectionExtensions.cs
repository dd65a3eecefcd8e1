// Registers the stand-ins of this folder for the platform's remote services.
using Calrara.Fx.AppRoutes;
using Calrara.Fx.Security;
using Microsoft.Extensions.DependencyInjection;

namespace Calrara.Fx.Stubs
{
    public static class StandInServiceCollectionExtensions
    {
        public static IServiceCollection AddCalraraStandIns(this IServiceCollection services)
        {
            services.AddOptions<StandInSettings>().BindConfiguration(StandInSettings.SectionName);
            services.AddSingleton<RoleStore>();
            services.AddScoped<IAuthService, SignInServiceStandIn>();
            services.AddSingleton<IAzureAdResources, AzureAdResourcesStandIn>();
            services.AddSingleton<IAppRouteService, AppRouteServiceStandIn>();
            services.AddScoped<ICalraraAuthorizationService, AuthorizationServiceStandIn>();
            return services;
        }
    }
}
