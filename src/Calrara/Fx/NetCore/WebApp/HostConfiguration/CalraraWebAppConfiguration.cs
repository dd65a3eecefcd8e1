/*
 * Collects startup work from configuration code and replays it at the host's build stages, through
 * one shared process-wide instance. Each registration method either queues its delegate or runs it
 * at once. It runs at once when the matching Initialize method has already stored the target
 * (configuration root, service collection or MVC builder), so late callers are not lost. The
 * Initialize methods store the target before draining their queue, then clear the queue.
 * Application actions are always queued. They run in InitializeApplicationBuilder, which also
 * resolves the startup singletons and wires routing, authentication, authorization and
 * controllers.
 */
using Calrara.Fx.HostConfiguration;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Calrara.Fx.NetCore.WebApp.HostConfiguration
{
    /// <summary>
    /// The process-wide web app configuration. Configuration calls queue their work here; the host
    /// builder applies it: the final configuration first, then the services, then the MVC builder
    /// and the application pipeline.
    /// </summary>
    public class CalraraWebAppConfiguration : ICalraraWebAppConfiguration
    {
        /// <summary>
        /// The single shared instance; the constructor is protected, so other code gets an instance
        /// only through here or a subclass.
        /// </summary>
        public static ICalraraWebAppConfiguration Instance { get; } = new CalraraWebAppConfiguration();

        private readonly object _lock = new object();
        /// <summary>
        /// Method handles of the delegates already run by RunOneTimeOnly, guarded by _lock.
        /// </summary>
        private readonly HashSet<MethodInfo> _ranCallSites = new HashSet<MethodInfo>();
        private readonly List<Action<IServiceCollection>> _serviceActions = new List<Action<IServiceCollection>>();
        private readonly List<Action<IConfigurationRoot>> _configurationBuiltActions = new List<Action<IConfigurationRoot>>();
        private readonly List<Action<WebHostBuilderContext, IApplicationBuilder>> _applicationActions = new List<Action<WebHostBuilderContext, IApplicationBuilder>>();
        private readonly List<Action<IMvcBuilder>> _mvcActions = new List<Action<IMvcBuilder>>();
        /// <summary>
        /// Service types registered through AddStartupSingleton, resolved in
        /// InitializeApplicationBuilder so they are built at startup rather than on first use.
        /// </summary>
        private readonly List<Type> _startupSingletons = new List<Type>();
        /// <summary>
        /// Null until InitializeServices; once set, ConfigureServices runs delegates at once
        /// instead of queuing them. The two fields below do the same for OnFinalConfigurationBuilt
        /// and ConfigureMvc.
        /// </summary>
        private IServiceCollection _services;
        private IConfigurationRoot _finalConfiguration;
        private IMvcBuilder _mvcBuilder;

        protected CalraraWebAppConfiguration()
        {
        }

        /// <summary>
        /// A lambda is compiled into one method per call site (per closed type inside a generic
        /// method), so the delegate's method identifies the call site.
        /// </summary>
        public void RunOneTimeOnly(Action action)
        {
            lock (_lock)
            {
                // HashSet.Add returns false for a method already seen, so a second call from the
                // same call site returns here even if its lambda captured other values; the action
                // itself runs outside the lock, so a slow action does not hold up other callers.
                if (!_ranCallSites.Add(action.Method))
                    return;
            }
            action();
        }

        /// <summary>
        /// Once the host is applying services, a new registration is applied at once.
        /// </summary>
        public void ConfigureServices(Action<IServiceCollection> configureServices)
        {
            if (_services != null)
                configureServices(_services);
            else
                _serviceActions.Add(configureServices);
        }

        public void OnFinalConfigurationBuilt(Action<IConfigurationRoot> onFinalConfigurationBuilt)
        {
            if (_finalConfiguration != null)
                onFinalConfigurationBuilt(_finalConfiguration);
            else
                _configurationBuiltActions.Add(onFinalConfigurationBuilt);
        }

        public IStartupSingletonBuilder AddStartupSingleton()
        {
            return new StartupSingletonBuilder(this);
        }

        public void ConfigureApplication(Action<WebHostBuilderContext, IApplicationBuilder> applicationBuilderAction)
        {
            _applicationActions.Add(applicationBuilderAction);
        }

        public void ConfigureMvc(Action<IMvcBuilder> mvcBuilderAction)
        {
            if (_mvcBuilder != null)
                mvcBuilderAction(_mvcBuilder);
            else
                _mvcActions.Add(mvcBuilderAction);
        }

        internal void InitializeConfiguration(IConfigurationRoot configuration)
        {
            // Stored before the loop, so a queued action that calls OnFinalConfigurationBuilt runs
            // its delegate at once instead of appending to the list being walked.
            _finalConfiguration = configuration;
            for (var i = 0; i < _configurationBuiltActions.Count; i++)
                _configurationBuiltActions[i](configuration);
            _configurationBuiltActions.Clear();
        }

        internal void InitializeServices(IServiceCollection services)
        {
            // Set first for the same reason: registrations made by a queued action, such as
            // StartupSingletonBuilder.For, apply at once.
            _services = services;
            for (var i = 0; i < _serviceActions.Count; i++)
                _serviceActions[i](services);
            _serviceActions.Clear();
        }

        internal void InitializeMvcBuilder(IMvcBuilder mvcBuilder)
        {
            // Set before the foreach, so a queued action that calls ConfigureMvc runs at once and
            // does not modify _mvcActions during enumeration, which would throw.
            _mvcBuilder = mvcBuilder;
            foreach (var mvcAction in _mvcActions)
                mvcAction(mvcBuilder);
            _mvcActions.Clear();
        }

        /// <summary>
        /// Routing first, then the configured middlewares in the order they were added, then
        /// authentication and authorization (where registered) in front of the controllers.
        /// </summary>
        internal void InitializeApplicationBuilder(IApplicationBuilder applicationBuilder, WebHostBuilderContext context)
        {
            var services = applicationBuilder.ApplicationServices;
            // Resolving each type forces its singleton factory to run now; the results are not
            // kept here, the container holds them.
            foreach (var startupSingleton in _startupSingletons)
                services.GetRequiredService(startupSingleton);

            // Routing comes first, so the actions' middleware and the authentication and
            // authorization below run after an endpoint has been selected.
            applicationBuilder.UseRouting();
            foreach (var applicationAction in _applicationActions)
                applicationAction(context, applicationBuilder);

            // GetRequiredService throws if the provider offers no IServiceProviderIsService. Each
            // check below adds its middleware only when the matching service was registered, e.g.
            // UseAuthentication only after AddAuthentication.
            var registered = services.GetRequiredService<IServiceProviderIsService>();
            if (registered.IsService(typeof(IAuthenticationSchemeProvider)))
                applicationBuilder.UseAuthentication();
            if (registered.IsService(typeof(IAuthorizationService)))
                applicationBuilder.UseAuthorization();
            // Controllers are mapped only when MVC controllers were added, since
            // IActionDescriptorCollectionProvider is registered with them.
            if (registered.IsService(typeof(IActionDescriptorCollectionProvider)))
                applicationBuilder.UseEndpoints(endpoints => endpoints.MapControllers());
        }

        private class StartupSingletonBuilder : IStartupSingletonBuilder
        {
            private CalraraWebAppConfiguration Config { get; }

            public StartupSingletonBuilder(CalraraWebAppConfiguration config)
            {
                Config = config;
            }

            public void For<TService>(Func<IServiceProvider, TService> implementationFactory) where TService : class
            {
                // Records the type for startup resolution and registers the factory;
                // ConfigureServices queues or applies the registration depending on whether
                // InitializeServices has run.
                Config._startupSingletons.Add(typeof(TService));
                Config.ConfigureServices(services => services.AddSingleton(implementationFactory));
            }
        }
    }
}
