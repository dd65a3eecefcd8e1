using Microsoft.AspNetCore.Mvc;
using Calrara.Fx.NetCore.HostConfiguration;
using Calrara.Fx.NetCore.WebApp.Security;
using System;

namespace Calrara.Fx.NetCore.WebApp.HostConfiguration
{
  /// <summary>
  /// Allow pick and choose what we want to add to our project instead of AddCalraraFxWebApp()
  /// </summary>
  public interface ICalraraFxWebAppEmptyConfigurationOptions : ICalraraFxNetCoreEmptyOptionsProvider<ICalraraFxWebAppEmptyConfigurationOptions>
  {
    /// <summary>
    /// Adds the AddFxWebAppDefault defined in ICalraraFxWebAppConfigurationOptions i.e. AddCalraraMvc() and AddCalraraMediaProvider()
    /// </summary>
    ICalraraFxWebAppEmptyConfigurationOptions AddFxWebAppDefault();

    /// <summary>
    /// Add Cookie authentication and OpenIdConnect
    /// </summary>
    ICalraraFxWebAppEmptyConfigurationOptions AddCalraraAuthentication(Action<CalraraAuthenticationOptions> configureOptions = null);

    /// <summary>
    /// Add the business services with all it's optional parts
    /// </summary>
    ICalraraFxWebAppEmptyConfigurationOptions AddFxWebAppBusinessServices();

    /// <summary>
    /// Add Calrara Authorization Policy and CalraraRoleHandler
    /// </summary>
    ICalraraFxWebAppEmptyConfigurationOptions AddCalraraAuthorization(Action<CalraraAuthorizationOptions> configureOptions = null);

    /// <summary>
    /// Each of these returns the same builder so calls can be chained.
    /// </summary>
    ICalraraFxWebAppEmptyConfigurationOptions AddCalraraBundleHosting();

    ICalraraFxWebAppEmptyConfigurationOptions AddCalraraFontHosting();

    ICalraraFxWebAppEmptyConfigurationOptions AddCalraraImageHosting();

    /// <summary>
    /// Adds the Default<Actio<MVCOptions>>
    /// Adds controllers
    /// Configures the the WebApp to use since it's needed to handle view actions properly
    /// Adds a swagger documentation and doing all the required setup for it to work to generate Client Context
    /// Adds AddApplicationInsightsTelemetry and removes DeveloperExceptionPageMiddleware
    /// Adds Cors with policy
    /// </summary>
    /// <param name="setupAction"> 
    /// Use this to configure the default MVCOptions, the action will be set after defaults has been set in AddCalraraMvc()
    /// Set ConfigureCalraraMvc(Action<MvcOptions> = null) to AddCalraraFxWebApp() for the same effect 
    /// </param>
    /// <param name="includeAllControllers">
    /// AddFxWebApp() will add the MVC and all the controllers from the Non-Static Method standing (Default true) 
    /// in the asp.net core so you might get multiple versions of all the conrollers. 
    /// If setting this as false you will have to do this individually when wanting to add a controller.
    /// </param>
    /// <param name="manualJsonConfiguration">
    /// With this action you can create your own configuration based on the current asp.net core JsonOptions.
    /// Set ConfigureCalraraMvc(Action<MvcOptions> = null) to AddCalraraFxWebApp() for the same effect.
    /// </param>
    /// <param name="requireAuthorizedByDefault"> This setting will enforce Authorization [Authorize] on all actions by default. Currently CalraraRoles are required AnyRole on this globla filter. You therefore need to either define [Authorize] with the required role, or [AllowAnonymous] in all your actions</param>
    ICalraraFxWebAppEmptyConfigurationOptions AddCalraraMvc(Action<MvcOptions> setupAction = null, bool includeAllControllers = true, bool requireAuthorizedByDefault = true, Action<JsonOptions> manualJsonConfiguration = null);

    /// <summary>
    /// Registers the content security policy setup as one of the optional building blocks.
    /// </summary>
    ICalraraFxWebAppEmptyConfigurationOptions AddCalraraContentSecurityPolicy();

    ICalraraFxWebAppEmptyConfigurationOptions AddCalraraReadinessCheck();

    /// <summary>
    /// Registers the service that serves file resources, ICalraraFileResourcesService.
    /// </summary>
    ICalraraFxWebAppEmptyConfigurationOptions AddCalraraFileResourceService();
  }
}
