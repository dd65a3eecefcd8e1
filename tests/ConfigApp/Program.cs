using Calrara.Fx.HostConfiguration.Extensions;
using Calrara.Fx.Models.Properties;
using Calrara.Fx.Models.Properties.Primititives;
using Calrara.Fx.NetCore.Apps;
using Calrara.Fx.NetCore.EnterpriseProperties;
using Calrara.Fx.NetCore.PropertyConversion;
using Calrara.Fx.NetCore.WebApp.HostConfiguration;
using Calrara.Fx.NetCore.WebApp.Hosting;
using Calrara.Fx.Stubs;
using Calrara.Fx.Tenant;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.Filters;

namespace ConfigApp
{
    /// <summary>
    /// First argument "empty": parts picked with AddCalraraFxWebAppWithEmptyOptions; otherwise the
    /// default web app with the optional registrations. The rest goes to the host builder.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Passed to SetCurrentServiceId. The probe reports ICalraraServices.Current.Id, so a test
        /// can compare it with this value.
        /// </summary>
        internal static readonly Guid ServiceId = new Guid("3c1f0e2d-5b6a-4c7d-9e8f-0a1b2c3d4e5f");
        /// <summary>
        /// Set only by the option callbacks of the default setup. Because they are typed object,
        /// the probe's == compares them with the resolved services by reference.
        /// </summary>
        internal static object AppOptions, EnterpriseOptions, FxOptions;

        public static void Main(string[] args)
        {
            // Needs at least one argument: args[0] picks the setup and args[1..] goes to the
            // builder.
            new CalraraHostBuilder(args[1..]).ConfigureCalraraFx((config, logger) =>
            {
                // Runs in both setups. The first selector's attribute route is replaced, so the
                // probe answers at probe/renamed instead of its own probe template.
                config.ManuallyRegisterController().Add<ProbeController>(model => model.Selectors[0].AttributeRouteModel = new AttributeRouteModel(new RouteAttribute("probe/renamed")));
                if (args[0] == "empty")
                {
                    // includeAllControllers: false keeps HiddenController out, leaving only the
                    // manually registered ProbeController.
                    config.AddCalraraFxWebAppWithEmptyOptions(options => options
                        .AddFxWebAppDefault()
                        .AddCalraraMvc(includeAllControllers: false, requireAuthorizedByDefault: false)
                        .AddCalraraReadinessCheck()
                        .AddCalraraImageHosting()
                        .AddCalraraFxNetCore(_ => { }, netCore => netCore.AddCalraraIdentityPropertyConversionCapabilities()));
                    return;
                }
                config.ConfigureServices(services => services.AddCalraraStandIns());
                // ProbeFilter is added as a service through the MVC builder. The probe's
                // mvcBuilder entry names it only if this callback ran.
                config.ConfigureMvc(mvc => mvc.Services.AddSingleton<ProbeFilter>());
                config.AddCalraraFxWebApp(options => options
                    .SetCurrentServiceId(ServiceId)
                    .ConfigureCalraraMvc(mvc => mvc.Filters.Add(new ProbeFilter()))
                    .AddIdentityPropertyConverter<ProbeConverter, ProbeDefinition, ProbeValue>()
                    .AddPropertyPrimitiveCreator<ProbeCreator, ProbeDefinition, ProbeValue>()
                    .AddAppHandlers(o => AppOptions = o)
                    .AddEnterprisePropertyFieldProvider(o => EnterpriseOptions = o)
                    .ConfigureCalraraFx(o => FxOptions = o)
                    .ReplicateOwnPermissionToLocalDatabase<ProbeListener, ProbeDatabase>()
                    .AddCalraraIdentitySynchronizationCapabilities());
            }).Run();
        }
    }

    public class ProbeValue : PropertyValue { }
    public class ProbeDefinition : PropertyDefinition<ProbeValue> { }
    public class ProbeConverter : IPropertyConverter<ProbeDefinition, ProbeValue> { }
    public class ProbeCreator : IPropertyDefinitionPrimitiveCreator<ProbeDefinition, ProbeValue> { }
    public class ProbeListener { }
    public class ProbeDatabase { }

    /// <summary>
    /// Marks every response it sees.
    /// </summary>
    public class ProbeFilter : IResultFilter
    {
        /// <summary>
        /// Sets the header just before each result runs, so it reaches the response.
        /// </summary>
        public void OnResultExecuting(ResultExecutingContext context) => context.HttpContext.Response.Headers["X-Probe"] = "mvc-options";
        public void OnResultExecuted(ResultExecutedContext context) { }
    }

    /// <summary>
    /// Reports what the configuration left in the service provider.
    /// </summary>
    [AllowAnonymous]
    [Route("probe")]
    public class ProbeController : ControllerBase
    {
        [HttpGet]
        public Dictionary<string, string> Get()
        {
            var services = HttpContext.RequestServices;
            // Gives the concrete type name, or null when the service is not registered.
            string Name(object service) => service?.GetType().Name;
            return new Dictionary<string, string>
            {
                ["converters"] = string.Join(",", services.GetServices<IPropertyConverter>().Select(Name)),
                ["conversionService"] = Name(services.GetService<IPropertyConverterService>()),
                ["creator"] = Name(services.GetService<IPropertyDefinitionPrimitiveCreator<ProbeDefinition, ProbeValue>>()),
                ["appOptions"] = (Program.AppOptions != null && Program.AppOptions == services.GetService<IAppProviderOptions>()).ToString(),
                ["enterpriseOptions"] = (Program.EnterpriseOptions != null && Program.EnterpriseOptions == services.GetService<IEnterprisePropertyFieldProviderOptions>()).ToString(),
                ["fxOptions"] = (Program.FxOptions != null).ToString(),
                ["listener"] = Name(services.GetService<ProbeListener>()),
                ["database"] = Name(services.GetService<ProbeDatabase>()),
                ["serviceId"] = services.GetService<ICalraraServices>()?.Current.Id.ToString(),
                ["mvcBuilder"] = Name(services.GetService<ProbeFilter>()),
            };
        }
    }

    /// <summary>
    /// Registered by no one: found only when all controllers are included.
    /// </summary>
    [AllowAnonymous]
    [Route("hidden")]
    public class HiddenController : ControllerBase
    {
        [HttpGet]
        public string Get() => "hidden";
    }
}
