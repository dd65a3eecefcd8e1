using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.Extensions.DependencyInjection;
using Calrara.Fx.NetCore.WebApp.ControllerModelConventions;
using System;
using System.Reflection;

namespace Calrara.Fx.NetCore.WebApp.HostConfiguration
{
    /// <summary>
    /// Static methods for <see cref="ICalraraWebAppConfiguration"/>.
    /// </summary>
    public static class ICalraraWebAppConfigurationMethods
    {
        /// <summary>
        /// Configure the host application.
        /// </summary>
        /// <typeparam name="T">The type of the <see cref="ICalraraWebAppConfiguration"/>.</typeparam>
        /// <param name="calraraWebAppConfiguration">The configuration.</param>
        /// <param name="applicationBuilderAction">Callback to register application services.</param>
        /// <returns>The <see cref="ICalraraWebAppConfiguration"/>.</returns>
        public static T ConfigureApplication<T>(this T calraraWebAppConfiguration, Action<WebHostBuilderContext, IApplicationBuilder> applicationBuilderAction) where T : ICalraraWebAppConfiguration
        {
            // The cast assumes CalraraWebAppConfiguration; any other implementation gives null and
            // the next call throws.
            var instance = calraraWebAppConfiguration as CalraraWebAppConfiguration;
            instance.ConfigureApplication(applicationBuilderAction);
            return calraraWebAppConfiguration;
        }

        /// <summary>
        /// Configure the MVC builder.
        /// </summary>
        /// <typeparam name="T">The type of the <see cref="ICalraraWebAppConfiguration"/>.</typeparam>
        /// <param name="calraraWebAppConfiguration">The configuration.</param>
        /// <param name="mvcBuilderAction">Callback to register mvc services.</param>
        /// <returns>The <see cref="ICalraraWebAppConfiguration"/>.</returns>
        public static T ConfigureMvc<T>(this T calraraWebAppConfiguration, Action<IMvcBuilder> mvcBuilderAction) where T : ICalraraWebAppConfiguration
        {
            // Same cast rule as ConfigureApplication: only CalraraWebAppConfiguration instances
            // work here.
            var instance = calraraWebAppConfiguration as CalraraWebAppConfiguration;
            instance.ConfigureMvc(mvcBuilderAction);
            return calraraWebAppConfiguration;
        }
        
        /// <summary>
        /// Manually register Controller.
        /// </summary>
        /// <typeparam name="T">The type of the <see cref="ICalraraWebAppConfiguration"/>.</typeparam>
        /// <param name="calraraWebAppConfiguration">The configuration.</param>
        /// <returns>The <see cref="IControllerAdder{T}"/>.</returns>
        public static IControllerAdder<T> ManuallyRegisterAssembyControllers<T>(this T calraraWebAppConfiguration) where T : ICalraraWebAppConfiguration
        {
            // GetCallingAssembly resolves to the assembly that calls this method, so it must be
            // called directly from the assembly whose controllers are to be filtered; inlining or
            // a helper in another assembly would filter the wrong one.
            ControllerFilter.AddFilterAssembly(Assembly.GetCallingAssembly());
            return new ControllerAdder<T>(calraraWebAppConfiguration);
        }

        /// <summary>
        /// Manually register Controller.
        /// </summary>
        /// <typeparam name="T">The type of the <see cref="ICalraraWebAppConfiguration"/>.</typeparam>
        /// <param name="calraraWebAppConfiguration">The configuration.</param>
        /// <returns>The <see cref="IControllerAdder{T}"/>.</returns>
        public static IControllerAdder<T> ManuallyRegisterController<T>(this T calraraWebAppConfiguration) where T : ICalraraWebAppConfiguration
        {
            // Unlike the assembly variant, this filters no assembly, so added controllers only
            // join those already discovered.
            return new ControllerAdder<T>(calraraWebAppConfiguration);
        }

        private class ControllerAdder<T> : IControllerAdder<T> where T : ICalraraWebAppConfiguration
        {
            private T Config { get; }

            public ControllerAdder(T config)
            {
                this.Config = config;
            }

            /// <inheritdoc cref="IControllerAdder{T}" />
            public T Add<TController>() where TController : ControllerBase
            {
                ControllerFilter.AddController(typeof(TController));
                return Config;
            }

            /// <inheritdoc cref="IControllerAdder{T}" />
            public T Add<TController>(Action<ControllerModel> configureControllerAction) where TController : ControllerBase
            {
                // The model callback is stored per controller type and applied through the
                // convention when the controller model is built.
                CustomConfigureControllerModelConvention.AddConfigAction<TController>(configureControllerAction);
                ControllerFilter.AddController(typeof(TController));
                return Config;
            }

            /// <inheritdoc cref="IControllerAdder{T}"/>
            public T Done()
            {
                return Config;
            }
        }
    }
}
