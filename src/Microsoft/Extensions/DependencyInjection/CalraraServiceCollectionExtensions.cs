using Calrara.Fx.Http.Common.RequestConfiguration;
using Calrara.Fx.NetCore.WebApp.HostConfiguration;
using Calrara.Fx.NetCore.WebApp.Http;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Http;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class CalraraServiceCollectionExtensions
    {
        internal const string AppSettingsSection = "CalraraAppSettings";

        /// <summary>
        /// HTTP clients made through IHttpClientFactory send, on each request, the headers that the
        /// current HTTP request's configuration gives.
        /// </summary>
        public static IServiceCollection AddHttpClientContextConfiguration<THttpRequestConfiguration>(this IServiceCollection services)
            where THttpRequestConfiguration : class, IHttpRequestConfiguration<THttpRequestConfiguration>
        {
            services.AddHttpClient();
            services.AddHttpContextAccessor();
            services.TryAddScoped<THttpRequestConfiguration>();
            services.TryAddEnumerable(ServiceDescriptor.Singleton<IHttpMessageHandlerBuilderFilter, HttpRequestConfigurationHandlerFilter<THttpRequestConfiguration>>());
            return services;
        }

        /// <summary>
        /// Binds the options to the settings section named after the type, under CalraraAppSettings.
        /// </summary>
        public static IServiceCollection AddAsOption<TOptions>(this IServiceCollection services) where TOptions : class
        {
            services.AddOptions<TOptions>().BindConfiguration($"{AppSettingsSection}:{typeof(TOptions).Name}");
            return services;
        }

        /// <summary>
        /// Applies the services queued on CalraraWebAppConfiguration.Instance.
        /// </summary>
        public static IServiceCollection DoCalraraServiceConfigurations(this IServiceCollection services)
        {
            (CalraraWebAppConfiguration.Instance as CalraraWebAppConfiguration)?.InitializeServices(services);
            return services;
        }
    }
}
