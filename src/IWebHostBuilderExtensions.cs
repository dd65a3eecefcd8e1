using System;
using System.Net.Http;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Http;
using Calrara.Fx.Logging.Extensions;
using Calrara.Fx.NetCore.WebApp.HostConfiguration;
using Calrara.Fx.NetCore.WebApp.Hosting;

public static class IWebHostBuilderExtensions
{
    /// <summary>
    /// Runs the caller's configuration against the shared CalraraWebAppConfiguration.Instance
    /// before the builder is returned. A null action is rejected up front rather than failing
    /// inside the try block.
    /// </summary>
    public static IWebHostBuilder InvokeCalraraConfiguration(this IWebHostBuilder builder, ILogger<CalraraHostBuilder> logger, Action<ICalraraWebAppConfiguration, ILogger<CalraraHostBuilder>> calraraConfiguration)
    {
        if (calraraConfiguration.IsNull()) throw new ArgumentNullException(nameof(calraraConfiguration), "Missing calraraConfiguration action, null");
        try
        {
            calraraConfiguration(CalraraWebAppConfiguration.Instance, logger);
        }
        catch (Exception ex)
        {
            // Failures are logged with the exception and then rethrown unchanged, so host startup
            // still stops on a configuration error.
            logger.LogError(ex, "Error running calrara configuration");
            throw;
        }
        return builder;
    }

    /// <summary>
    /// Applies the default URLs only when no server URLs setting exists yet. Explicit settings from
    /// configuration, environment or command line always win.
    /// </summary>
    public static IWebHostBuilder UseStartupUrlsOrDefault(this IWebHostBuilder builder, string[] defaultUrls = null)
    {
        // With no argument, the host listens on port 80 on every interface.
        defaultUrls ??= new[] { "http://*:80" };
        var urls = builder.GetSetting(WebHostDefaults.ServerUrlsKey);
        if (string.IsNullOrEmpty(urls))
            builder.UseUrls(defaultUrls);
        return builder;
    }

    internal static IWebHostBuilder UseDefaultCalraraHostConfigure(this IWebHostBuilder builder)
    {
        // Logging is wired through UseCalraraLogging with false. The meaning of that flag is
        // defined by that extension.
        builder.UseStartupUrlsOrDefault().ConfigureLogging(loggingBuilder => loggingBuilder.UseCalraraLogging(false));
        return builder;
    }

    /// <summary>
    /// The Calrara application configuration is combined with the caller's delegate so that it runs
    /// first. It is skipped when CalraraHostBuilder has no WebHostBuilderContext yet.
    /// </summary>
    public static IWebHostBuilder Configure(this IWebHostBuilder hostBuilder, Action<IApplicationBuilder> configureApp) =>
        WebHostBuilderExtensions.Configure(hostBuilder, (Action<IApplicationBuilder>)(app =>
        {
            if (CalraraHostBuilder.WebHostBuilderContext.IsNotNull())
                app.DoCalraraAppConfigurations(CalraraHostBuilder.WebHostBuilderContext);
        })
        + configureApp);

    /// <summary>
    /// In this overload the context comes from the framework itself, so the Calrara configuration
    /// always runs before configureApp.
    /// </summary>
    public static IWebHostBuilder Configure(this IWebHostBuilder hostBuilder, Action<WebHostBuilderContext, IApplicationBuilder> configureApp)
    {
        WebHostBuilderExtensions.Configure(hostBuilder, (Action<WebHostBuilderContext, IApplicationBuilder>)((ctx, app) => app.DoCalraraAppConfigurations(ctx))
        + configureApp);

        return hostBuilder;
    }
}
