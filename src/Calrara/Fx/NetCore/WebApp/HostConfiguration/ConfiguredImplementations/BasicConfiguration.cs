using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.CookiePolicy;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Calrara.Fx.Caching;
using Calrara.Fx.HostConfiguration;
using Calrara.Fx.Models.ApplicationInsights;
using Calrara.Fx.NetCore.WebApp.ApplicationInsights;
using Calrara.Fx.NetCore.WebApp.Http.Preconfigured.HttpRequestConfigurations;
using Calrara.Fx.NetCore.WebApp.Middlewares;
using Calrara.Fx.NetCore.WebApp.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrara.Fx.NetCore.WebApp.HostConfiguration.ConfiguredImplementations
{
    /// <summary>
    /// Additional configuration used by the host configuration builders
    /// </summary>
    internal class BasicConfiguration : CalraraHostConfigurationBase
    {
        /// <summary>
        /// The constructor for the configuration
        /// </summary>
        /// <param name="config"></param>
        public BasicConfiguration(ICalraraWebAppConfiguration config) : base(config)
        { }


        /// <summary>
        /// Used to configure the services to use the <see cref="BasicConfiguration"/>
        /// </summary>
        public void AddImplementations()
        {
            AddImplementationsInternal(services =>
            {
                // Every service and the middleware pipeline below is registered only once, however
                // often this is called.
                Config.RunOneTimeOnly(() =>
                {
                    AddOwnServices(services);
                });
            });
        }

        private void AddOwnServices(IServiceCollection services)
        {
            // CORS is only registered once the final configuration is built, because the allowed
            // origins come from config.
            AddCalraraCors(services);


            AddCalraraCookiePolicy(services);

            services.AddHttpClientContextConfiguration<ProvideIncomingReferer>();

            services.AddScoped<SessionCacheStateManager>();
            // Forwards the interface to the concrete scoped instance so both resolve to the same
            // object within a request.
            services.AddScoped<ISessionCacheStateManager>(provider => provider.GetRequiredService<SessionCacheStateManager>());

            services.AddScoped<CalraraHttpRequestMiddleware>();
            services.AddScoped<CalraraContextCreatorMiddleware>();

            services.AddScoped<CalraraRequestContextService>();
            // Both interfaces resolve to one scoped CalraraRequestContextService, so a value set
            // through one is seen through the other.
            services.AddScoped<ICalraraRequestContextProvider>(sp => sp.GetRequiredService<CalraraRequestContextService>());
            services.AddScoped<ICalraraRequestContext>(sp => sp.GetRequiredService<CalraraRequestContextService>());

            services.AddHttpContextAccessor();

            // Telemetry is added only when the instrumentation key environment variable is set.
            AddApplicationInsights(services);

            ConfigureWebApp();
        }


        private void ConfigureWebApp()
        {
            var webConfig = (ICalraraWebAppConfiguration)Config;

            webConfig.ManuallyRegisterAssembyControllers();

            webConfig.ConfigureApplication((ctx, app) =>
            {
                if (ctx.HostingEnvironment.IsDevelopment())
                {
                    app.UseDeveloperExceptionPage();
                }

                // The request middleware runs before the context creator, and both run before CORS
                // and the cookie policy.
                app.UseMiddleware<CalraraHttpRequestMiddleware>();
                app.UseMiddleware<CalraraContextCreatorMiddleware>();

                app.UseCors("AllowCalrara");

                app.UseCookiePolicy();
            });
        }


        private void AddApplicationInsights(IServiceCollection services)
        {
            string instrumentationKey = Environment.GetEnvironmentVariable(SharedConstants.EnvironmentVariables.ApplicationInsights.InstrumentationKey);


            if (!string.IsNullOrEmpty(instrumentationKey))
            {
                services.AddAsOption<ApplicationInsightsWebAppOptions>();

                services.AddApplicationInsightsTelemetryProcessor<CalraraTelemetryProcessor>();

                services.AddApplicationInsightsTelemetry(options =>
                {
                    options.InstrumentationKey = instrumentationKey;
                });
            }
        }


        private void AddCalraraCookiePolicy(IServiceCollection services)
        {
            //used to resolve calrara token key cookies in <browser> IFRAMES
            services.Configure<CookiePolicyOptions>(options =>
            {
                // Unspecified is the lowest floor, so cookies can keep SameSite=None for use
                // inside iframes.
                options.MinimumSameSitePolicy = SameSiteMode.Unspecified;

                // Both appending and deleting cookies go through the same user agent check.
                options.OnAppendCookie = cookieContext => CheckSameSite(cookieContext.Context, cookieContext.CookieOptions);

                options.OnDeleteCookie = cookieContext =>
                CheckSameSite(cookieContext.Context, cookieContext.CookieOptions);
            }
            );
        }


        private void AddCalraraCors(IServiceCollection services)
        {
            //this happens after the configuration is built, but it is just to get the
            //allowed origins from config
            Config.OnFinalConfigurationBuilt((cfgRoot) =>
            {
                // The setting holds a JSON array of origin strings; a missing value gives null and
                // the lookups below then throw.
                var allowedOriginsJson = cfgRoot.GetSection("CalraraAppSettings:CalraraEnvironmentSettings:AllowCorsOrigins").Value;

                var allowedOrigins = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(allowedOriginsJson);

                // localhost is always allowed, even if the config list leaves it out.
                if (allowedOrigins.Any(q => q == "localhost").Is(false))
                {
                    allowedOrigins.Add("localhost");
                }

                services.AddCors(options =>
                 {
                     options.AddPolicy("AllowCalrara", builder =>
                     {
                         builder.SetIsOriginAllowed(origin =>
                         {
                             var env = Environment.GetEnvironmentVariable(SharedConstants.EnvironmentVariables.AspNetCore.Environment.EnvironmentVariableName);

                             // In Development every origin is accepted, whatever the list says.
                             if (env.Is("Development"))
                             {
                                 return true;
                             }

                             // Origins that are not absolute URIs or have no host are rejected.
                             if (!Uri.TryCreate(origin, UriKind.Absolute, out var originUri) || string.IsNullOrEmpty(originUri.Host))
                             {
                                 return false;
                             }

                             string originHost = originUri.Host;

                             // An entry with a scheme allows only its own scheme, host and port; a bare
                             // host such as "localhost" allows that host on any scheme and port.
                             var allowed = allowedOrigins.Any(q => q.Contains("://")
                                 ? Uri.TryCreate(q.Trim(), UriKind.Absolute, out var allowedUri) && Uri.Compare(allowedUri, originUri, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0
                                 : string.Equals(GetHostName(q), originHost, StringComparison.OrdinalIgnoreCase));

                             if (allowed.Is(false))
                             {
                                 return false;
                             }

                             return allowed;
                         })
                         .AllowAnyMethod()
                         .AllowAnyHeader()
                         .AllowCredentials()
                         .WithExposedHeaders("Access-Control-Allow-Headers", "Content-Type", "Access-Control-Request-Method", "Access-Control-Request-Headers", "Content-Disposition")
                         .SetPreflightMaxAge(TimeSpan.FromDays(365));
                     }
                     );
                 });
            });
        }

        private static string GetHostName(string allowedOrigin)
        {
            if (string.IsNullOrEmpty(allowedOrigin))
            {
                return string.Empty;
            }

            string host = allowedOrigin.Trim().Replace("https://", string.Empty).Replace("http://", string.Empty).TrimEnd('/');

            if (host.Contains(":"))
            {
                host = host.Substring(0, host.IndexOf(":"));
            }

            return host;
        }

        private void CheckSameSite(HttpContext httpContext, CookieOptions options)
        {
            // Only SameSite=None cookies are changed; other modes pass through unchanged.
            if (options.SameSite == SameSiteMode.None)
            {
                var userAgent = httpContext.Request.Headers["User-Agent"].ToString();
                if (DisallowsSameSiteNone(userAgent))
                {
                    // Browsers that mishandle None get Unspecified, which drops the SameSite
                    // attribute.
                    options.SameSite = SameSiteMode.Unspecified;
                }
            }
        }


        private bool DisallowsSameSiteNone(string userAgent)
        {
            // Cover all iOS based browsers here. This includes:
            // - Safari on iOS 12 for iPhone, iPod Touch, iPad
            // - WkWebview on iOS 12 for iPhone, iPod Touch, iPad
            // - Chrome on iOS 12 for iPhone, iPod Touch, iPad
            // All of which are broken by SameSite=None, because they use the iOS networking
            // stack.
            if (userAgent.Contains("CPU iPhone OS 12") || userAgent.Contains("iPad; CPU OS 12"))
            {
                return true;
            }

            // Cover Mac OS X based browsers that use the Mac OS networking stack.
            // This includes:
            // - Safari on Mac OS X.
            // This does not include:
            // - Chrome on Mac OS X
            // because they do not use the Mac OS networking stack.
            if (userAgent.Contains("Macintosh; Intel Mac OS X 10_14") && userAgent.Contains("Version/") && userAgent.Contains("Safari"))
            {
                return true;
            }

            // Cover Chrome 50-69, because some versions are broken by SameSite=None, and none
            // in this range require it.
            // Note: this covers some pre-Chromium Edge versions, but pre-Chromim Edge does not
            // require SameSite=None, so this is safe.
            // Note: this regex applies to Windows, Mac OS X, and Linux, deliberately.
            if (userAgent.Contains("Chrome/5") || userAgent.Contains("Chrome/6"))
            {
                return true;
            }

            return false;
        }
    }
}
