/*
 * Decides whether the current request path needs no sign-in by comparing it, as a case-insensitive
 * prefix, with the paths listed in configuration.
 */
using Calrara.Fx.NetCore.WebApp.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;

namespace Calrara.Fx.NetCore.WebApp.Security
{
    /// <summary>
    /// Resources that need no sign-in: the path prefixes listed in the settings under
    /// CalraraAppSettings:AuthDisabledResources.
    /// </summary>
    public static class ResourceConfiguration
    {
        internal const string AuthDisabledResourcesSection = "CalraraAppSettings:AuthDisabledResources";

        public static bool CheckAuthDisabledResources(ICalraraRequestContext requestContext, IServiceProvider serviceProvider)
        {
            var path = requestContext.Path;
            if (path.IsNull())
                return false;

            var resources = serviceProvider.GetService<IConfiguration>()?.GetSection(AuthDisabledResourcesSection).Get<string[]>();
            // A null path, a missing IConfiguration or a missing section each give false; the
            // entry "/health" matches "/Health/live" and also "/healthcheck".
            return resources != null && resources.Any(resource => resource.IsNotNull() && path.StartsWith(resource, StringComparison.OrdinalIgnoreCase));
        }
    }
}
