// Registers the stand-ins of this folder for the platform's remote services.
using Calrara.Fx.AppRoutes;
using Calrara.Fx.Apps;
using Calrara.Fx.BusinessProfiles;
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
            services.AddScoped<IPermissionStore, PermissionStoreStandIn>();
            services.AddScoped<IPermissionStoreChangedHelperForCurrentIdentity, PermissionStoreChangedHelperStandIn>();
            services.AddSingleton<IBusinessProfilesService, BusinessProfilesServiceStandIn>();
            services.AddSingleton<IAppService, AppServiceStandIn>();
            return services;
        }
    }
}
