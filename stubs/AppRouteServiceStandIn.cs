// Stand-in for the platform's app-route registry (IAppRouteService): serves the routes listed in
// the settings, by path (the longest listed path that the requested path starts with) or by app
// instance id.
using Calrara.Fx.AppRoutes;
using Calrara.Fx.Models.Apps;
using Microsoft.Extensions.Options;

namespace Calrara.Fx.Stubs
{
    public class AppRouteServiceStandIn : IAppRouteService
    {
        private IOptionsMonitor<StandInSettings> Settings { get; }

        public AppRouteServiceStandIn(IOptionsMonitor<StandInSettings> settings)
        {
            Settings = settings;
        }

        public ValueTask<AppRoute> GetByPathAsync(string path)
        {
            var route = Settings.CurrentValue.AppRoutes
                .Where(r => path.StartsWith(r.Path, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(r => r.Path.Length)
                .FirstOrDefault();
            return ValueTask.FromResult(ToAppRoute(route));
        }

        public ValueTask<AppRoute> GetByAppInstanceIdAsync(Guid appInstanceId)
        {
            return ValueTask.FromResult(ToAppRoute(Settings.CurrentValue.AppRoutes.FirstOrDefault(r => r.AppInstanceId == appInstanceId)));
        }

        private static AppRoute ToAppRoute(AppRouteSetting route)
        {
            return route == null ? null : new AppRoute { AllowAnonymous = route.AllowAnonymous, AllowMobileLogin = route.AllowMobileLogin };
        }
    }
}
