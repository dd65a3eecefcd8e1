/*
 * Collects web-app startup choices made through a fluent chain and applies them to an
 * ICalraraWebAppConfiguration. Most methods either append an action to one of four lists or act on
 * Config at once. DefaultOptions and OptionalOptions hold parameterless steps that
 * DoConfigurations runs in that order. CalraraFxNetCoreOptions and CalraraFxNetCoreOptionalOptions
 * hold actions on the NetCore implementation interfaces, which AddFxNetCoreDefault forwards into
 * Config.AddCalraraFxNetCore. DoDefaultConfigurations queues a fixed feature set and then runs
 * everything, while DoEmptyConfigurations runs only what callers queued; the versioned-data,
 * file-storage and post methods check type ownership and register controllers at call time rather
 * than at replay.
 */
#region

using Calrara.Fx.HostConfiguration;
using Calrara.Fx.HostConfiguration.ConfiguredImplementations;
using Calrara.Fx.HostConfiguration.Extensions;
using Calrara.Fx.Json.ContractResolvers;
using Calrara.Fx.NetCore.HostConfiguration;
using Calrara.Fx.NetCore.WebApp.ControllerModelConventions;
using Calrara.Fx.NetCore.WebApp.Security;
using Calrara.Fx.NetCore.WebApp.Services;
using Calrara.Fx.NetCore.HostConfiguration.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Calrara.Fx.Models.Properties;
using Calrara.Fx.NetCore.EnterpriseProperties;
using Newtonsoft.Json;
using Calrara.Fx.NetCore.WebApp.HostConfiguration.ConfiguredImplementations;
using Calrara.Fx.NetCore.WebApp.ModelBinders;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Authorization;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Calrara.Fx.Models.Post;
using Calrara.Fx.Models.FileStorage;
using Calrara.Fx.Models.MediaPicker;
using Calrara.Fx.NetCore.FileStorage;
using Calrara.Fx.Models.VersionedData;
using Microsoft.Extensions.Configuration;
using Calrara.Fx.ImageProcessing;
using Calrara.Fx.NetCore.WebApp.Extensions;
using Microsoft.AspNetCore.Hosting;
using Calrara.Fx.NetCore.PropertyConversion;
using Calrara.Fx.MediaPicker;
using Calrara.Fx.NetCore.Apps;
using Calrara.Fx.NetCore.Features;
using Calrara.Fx.NetCore.Hosting;
using Calrara.Fx.NetCore.Post;
using Calrara.Fx.NetCore.Repositories.Post;
using Calrara.Fx.NetCore.VersionedData;
using Microsoft.AspNetCore.Authorization;
using Calrara.Fx.NetCore.WebApp.Controllers;
using Calrara.Fx.NetCore.WebApp.Controllers.FileStorage;
using Calrara.Fx.NetCore.WebApp.Controllers.MediaPicker;
using Calrara.Fx.NetCore.WebApp.Controllers.Post;
using Calrara.Fx.NetCore.WebApp.Controllers.VersionedData;
using Calrara.Fx.NetCore.WebApp.MediaPicker;
using static Calrara.Fx.NetCore.WebApp.MediaPicker.MediaPickerFileStorageService;
using Calrara.Fx.FileStorage.HttpContract;
using Calrara.Fx.Post.HttpContract;
using Calrara.Fx.NetCore.VersionedData.HttpContract;
using Calrara.Fx.Models;
using System.Reflection;

#endregion

namespace Calrara.Fx.NetCore.WebApp.HostConfiguration
{
    /// <summary>
    /// Implements both option interfaces, so each method can return this typed as the group the
    /// caller is meant to continue with: empty-options methods return one, optional-implementation
    /// methods the other.
    /// </summary>
    public class CalraraFxNetCoreWebAppConfiguration : ICalraraFxWebAppEmptyConfigurationOptions, ICalraraFxWebAppOptionalImplementations
    {
        /// <summary>
        /// Actions run against the required NetCore implementations inside the first callback that
        /// AddFxNetCoreDefault passes to Config. AddFxWebAppAuthentication is the only method in
        /// this class that adds to it.
        /// </summary>
        private List<Action<ICalraraFxNetCoreRequiredImplementations>> CalraraFxNetCoreOptions { get; set; }
        /// <summary>
        /// Replayed after AddCalraraDataMigrationsHistory inside AddFxNetCoreDefault, in the order
        /// the calls were made. Like the required list, it is read only on the default path.
        /// </summary>
        private List<Action<ICalraraFxNetCoreOptionalImplementations>> CalraraFxNetCoreOptionalOptions { get; set; }
        /// <summary>
        /// Queued web-app setup steps, run in insertion order by DoConfigurations before anything
        /// in OptionalOptions. The same kind of step can appear more than once, since several
        /// methods queue the file-resource step.
        /// </summary>
        private List<Action> DefaultOptions { get; set; }
        /// <summary>
        /// Steps run after every DefaultOptions entry; AddIdentityPropertyConverter is the only
        /// method that fills it.
        /// </summary>
        private List<Action> OptionalOptions { get; set; }
        private ICalraraWebAppConfiguration Config { get; }
        /// <summary>
        /// All four lists start empty, and config is kept as the target every queued or immediate
        /// step writes to.
        /// </summary>
        public CalraraFxNetCoreWebAppConfiguration(ICalraraWebAppConfiguration config)
        {
            CalraraFxNetCoreOptions = new List<Action<ICalraraFxNetCoreRequiredImplementations>>();
            CalraraFxNetCoreOptionalOptions = new List<Action<ICalraraFxNetCoreOptionalImplementations>>();
            DefaultOptions = new List<Action>();
            OptionalOptions = new List<Action>();
            Config = config;
        }

        /// <summary>
        /// Nothing is configured here; configureOptions is captured and handed to the NetCore
        /// optional interface when AddFxNetCoreDefault replays the list.
        /// </summary>
        public ICalraraFxWebAppOptionalImplementations AddFeatureHandlers(Action<IFeatureProviderOptions> configureOptions)
        {
            CalraraFxNetCoreOptionalOptions.Add(calraraFxNetCoreOptions => calraraFxNetCoreOptions.AddFeatureHandlers(configureOptions));
            return this;
        }
        /// <summary>
        /// Convenience overload that always asks for the web API controller to be registered.
        /// </summary>
        public ICalraraFxWebAppOptionalImplementations AddVersionedDataStorageCapabilities<TVersionedDataType, TPermissionCheckerImpl>(Guid sqlResourceId) where TVersionedDataType : DataToVersion, new() where TPermissionCheckerImpl : class, IVersionedDataTypePermissionHandler<TVersionedDataType>
        {
            return this.AddVersionedDataStorageCapabilities<TVersionedDataType, TPermissionCheckerImpl>(sqlResourceId, true);
        }
        public ICalraraFxWebAppOptionalImplementations AddPropertyPrimitiveCreator<TCreator, TPropertyDefinition, TPropertyValue>()
            where TCreator : class, Models.Properties.Primititives.IPropertyDefinitionPrimitiveCreator<TPropertyDefinition, TPropertyValue>
            where TPropertyDefinition : Models.Properties.PropertyDefinition<TPropertyValue>, new()
            where TPropertyValue : Models.Properties.PropertyValue, new()
        {
            // Both the queued NetCore entry and the call after it sit inside RunOneTimeOnly, so
            // the entry for this creator is queued only when that guard runs its body.
            Config.RunOneTimeOnly(() =>
            {
                CalraraFxNetCoreOptionalOptions.Add(calraraFxNetCoreOptions => calraraFxNetCoreOptions.AddPropertyPrimitiveCreator<TCreator, TPropertyDefinition, TPropertyValue>());
                AddPrimitiveRemoteWriterController();
            });
            return this;
        }

        private void AddPrimitiveRemoteWriterController()
        {
        }

        public ICalraraFxWebAppOptionalImplementations AddVersionedDataStorageCapabilities<TVersionedDataType, TPermissionCheckerImpl>(Guid sqlResourceId, bool addWebApiController = true) where TVersionedDataType : DataToVersion, new() where TPermissionCheckerImpl : class, IVersionedDataTypePermissionHandler<TVersionedDataType>
        {
            // The type's own instance declares which service owns it, and that id is compared with
            // the one the process was started with. Both checks below throw at call time, before
            // any controller is registered or anything is queued.
            var calraraServiceIdOwner = new TVersionedDataType().CalraraServiceId;
            var currentCalraraServiceId = Environment.GetEnvironmentVariable(SharedConstants.EnvironmentVariables.CalraraServiceInfo.ServiceId.EnvironmentVariableName);
            if (currentCalraraServiceId.IsNull())
                throw new ArgumentException($"Can't get current calrara service id, missing environment variable {SharedConstants.EnvironmentVariables.CalraraServiceInfo.ServiceId.EnvironmentVariableName}");
            // Guid.Parse throws FormatException when the variable holds text that isn't a GUID, so
            // a malformed value also stops the chain here.
            if (Guid.Parse(currentCalraraServiceId) != calraraServiceIdOwner)
                throw new ArgumentException($"Can't {nameof(AddVersionedDataStorageCapabilities)} for type {typeof(TVersionedDataType).FullName}. The type states to be owned by calrara web app with id: {calraraServiceIdOwner}, current calrara service id is: {currentCalraraServiceId}");

            // With false, only the storage capability is queued and no controller is registered
            // for the type.
            if (addWebApiController)
            {
                Config.RunOneTimeOnly(() =>
                {
                    // Registers the generic controller closed over the type. The callback rewrites
                    // each selector that already carries an attribute route so the controller
                    // answers under the route CreateBaseRouteForType builds for
                    // TVersionedDataType; selectors without an attribute route are left as they
                    // are.
                    Config.ManuallyRegisterAssembyControllers().Add<VersionedDataController<TVersionedDataType>>(controllerModel =>
                    {
                        foreach (var controllerModelSelector in controllerModel.Selectors)
                        {
                            if (controllerModelSelector.AttributeRouteModel != null)
                                controllerModelSelector.AttributeRouteModel = new AttributeRouteModel(new RouteAttribute(VersionedDataService.Routes.CreateBaseRouteForType<TVersionedDataType>()));
                        }
                    });
                });
            }

            // Queued whatever addWebApiController was, with sqlResourceId passed through unchanged
            // when AddFxNetCoreDefault replays it.
            CalraraFxNetCoreOptionalOptions.Add(calraraFxNetCoreOptions => calraraFxNetCoreOptions.AddVersionedDataStorageCapabilities<TVersionedDataType, TPermissionCheckerImpl>(sqlResourceId));
            return this;
        }

        /// <summary>
        /// Explicit interface implementation, so it can only be called through a reference typed as
        /// the base interface; IPermissionsChangedListenerImpl and DatabaseContext are generic type
        /// parameters of this method.
        /// </summary>
        ICalraraFxWebAppOptionalImplementations ICalraraFxNetCoreOptionalImplementationsBase<ICalraraFxWebAppOptionalImplementations>.ReplicateOwnPermissionToLocalDatabase<IPermissionsChangedListenerImpl, DatabaseContext>()
        {
            CalraraFxNetCoreOptionalOptions.Add(calraraFxNetCoreOptions => calraraFxNetCoreOptions.ReplicateOwnPermissionToLocalDatabase<IPermissionsChangedListenerImpl, DatabaseContext>());
            return this;
        }

        /// <summary>
        /// Same ownership check and route rewrite as the versioned-data method, except that the
        /// controller is registered on every call path and the route comes from the file-storage
        /// contract.
        /// </summary>
        public ICalraraFxWebAppOptionalImplementations AddFileStorageProvider<TFileMetadataType, TFileStorageProviderImpl>(Guid sqlResourceId) where TFileMetadataType : FileMetadata, new() where TFileStorageProviderImpl : class, IFileStorageProvider<TFileMetadataType>
        {
            var calraraServiceIdOwner = new TFileMetadataType().CalraraServiceId;
            var currentCalraraServiceId = Environment.GetEnvironmentVariable(SharedConstants.EnvironmentVariables.CalraraServiceInfo.ServiceId.EnvironmentVariableName);
            if (currentCalraraServiceId.IsNull())
                throw new ArgumentException($"Can't get current calrara service id, missing environment variable {SharedConstants.EnvironmentVariables.CalraraServiceInfo.ServiceId.EnvironmentVariableName}");
            if (Guid.Parse(currentCalraraServiceId) != calraraServiceIdOwner)
                throw new ArgumentException($"Can't {nameof(AddFileStorageProvider)} for type {typeof(TFileMetadataType).FullName}. The type states to be owned by calrara web app with id: {calraraServiceIdOwner}, current calrara service id is: {currentCalraraServiceId}");

            Config.RunOneTimeOnly(() =>
            {
                Config.ManuallyRegisterAssembyControllers().Add<FileStorageController<TFileMetadataType>>(controllerModel =>
                {
                    foreach (var controllerModelSelector in controllerModel.Selectors)
                    {
                        if (controllerModelSelector.AttributeRouteModel != null)
                            controllerModelSelector.AttributeRouteModel = new AttributeRouteModel(new RouteAttribute(Calrara.Fx.FileStorage.HttpContract.Routes.CreateBaseRouteForType<TFileMetadataType>()));
                    }
                });
            });

            CalraraFxNetCoreOptionalOptions.Add(calraraFxNetCoreOptions => calraraFxNetCoreOptions.AddFileStorageProvider<TFileMetadataType, TFileStorageProviderImpl>(sqlResourceId));
            return this;
        }
        /// <summary>
        /// This overload requires the provider to derive from DatabasePostStorageProvider and
        /// forwards sqlResourceId to the NetCore layer.
        /// </summary>
        public ICalraraFxWebAppOptionalImplementations AddPostProvider<TPostType, TPostContext, TPostProviderImpl, TPostEmailHandlerImpl>(Guid sqlResourceId)
            where TPostType : PostBaseWithContext<TPostContext>, new()
            where TPostContext : PostBaseContext, new()
            where TPostProviderImpl : DatabasePostStorageProvider<TPostType, TPostContext>, IPostService<TPostContext>
            where TPostEmailHandlerImpl : class, IPostEmailHandler<TPostType, TPostContext>, new()
        {
            // The owner id is read from the post's Context, not from the post itself, so new
            // TPostType() must produce a non-null Context or this line throws
            // NullReferenceException.
            var calraraServiceIdOwner = new TPostType().Context.CalraraServiceId;
            var currentCalraraServiceId = Environment.GetEnvironmentVariable(SharedConstants.EnvironmentVariables.CalraraServiceInfo.ServiceId.EnvironmentVariableName);
            if (currentCalraraServiceId.IsNull())
                throw new ArgumentException($"Can't get current calrara service id, missing environment variable {SharedConstants.EnvironmentVariables.CalraraServiceInfo.ServiceId.EnvironmentVariableName}");
            if (Guid.Parse(currentCalraraServiceId) != calraraServiceIdOwner)
                throw new ArgumentException($"Can't {nameof(AddPostProvider)} for type {typeof(TPostType).FullName}. The type states to be owned by calrara web app with id: {calraraServiceIdOwner}, current calrara service id is: {currentCalraraServiceId}");

            Config.RunOneTimeOnly(() =>
            {
                Config.ManuallyRegisterAssembyControllers().Add<PostController<TPostType, TPostContext>>(controllerModel =>
                {
                    foreach (var controllerModelSelector in controllerModel.Selectors)
                    {
                        if (controllerModelSelector.AttributeRouteModel != null)
                            controllerModelSelector.AttributeRouteModel = new AttributeRouteModel(new RouteAttribute(Calrara.Fx.Post.HttpContract.Routes.CreateBaseRouteForType<TPostType>()));
                    }
                });
            });

            CalraraFxNetCoreOptionalOptions.Add(calraraFxNetCoreOptions => calraraFxNetCoreOptions.AddPostProvider<TPostType, TPostContext, TPostProviderImpl, TPostEmailHandlerImpl>(sqlResourceId));
            return this;
        }
        
        /// <summary>
        /// Overload without a SQL resource: the provider only needs to implement
        /// IPostStorageProvider, and the queued NetCore call carries no id. Ownership check and
        /// controller route rewrite match the other overload.
        /// </summary>
        public ICalraraFxWebAppOptionalImplementations AddPostProvider<TPostType, TPostContext, TPostProviderImpl, TPostEmailHandlerImpl>()
            where TPostType : PostBaseWithContext<TPostContext>, new()
            where TPostContext : PostBaseContext, new()
            where TPostProviderImpl : class, IPostStorageProvider<TPostType, TPostContext>, IPostService<TPostContext>
            where TPostEmailHandlerImpl : class, IPostEmailHandler<TPostType, TPostContext>, new()
        {
            var calraraServiceIdOwner = new TPostType().Context.CalraraServiceId;
            var currentCalraraServiceId = Environment.GetEnvironmentVariable(SharedConstants.EnvironmentVariables.CalraraServiceInfo.ServiceId.EnvironmentVariableName);
            if (currentCalraraServiceId.IsNull())
                throw new ArgumentException($"Can't get current calrara service id, missing environment variable {SharedConstants.EnvironmentVariables.CalraraServiceInfo.ServiceId.EnvironmentVariableName}");
            if (Guid.Parse(currentCalraraServiceId) != calraraServiceIdOwner)
                throw new ArgumentException($"Can't {nameof(AddPostProvider)} for type {typeof(TPostType).FullName}. The type states to be owned by calrara web app with id: {calraraServiceIdOwner}, current calrara service id is: {currentCalraraServiceId}");

            Config.RunOneTimeOnly(() =>
            {
                Config.ManuallyRegisterAssembyControllers().Add<PostController<TPostType, TPostContext>>(controllerModel =>
                {
                    foreach (var controllerModelSelector in controllerModel.Selectors)
                    {
                        if (controllerModelSelector.AttributeRouteModel != null)
                            controllerModelSelector.AttributeRouteModel = new AttributeRouteModel(new RouteAttribute(Calrara.Fx.Post.HttpContract.Routes.CreateBaseRouteForType<TPostType>()));
                    }
                });
            });

            CalraraFxNetCoreOptionalOptions.Add(calraraFxNetCoreOptions => calraraFxNetCoreOptions.AddPostProvider<TPostType, TPostContext, TPostProviderImpl, TPostEmailHandlerImpl>());
            return this;
        }
        /// <summary>
        /// Captured for replay by AddFxNetCoreDefault, like the other pass-through methods that
        /// only add to CalraraFxNetCoreOptionalOptions.
        /// </summary>
        public ICalraraFxWebAppOptionalImplementations AddAppHandlers(Action<IAppProviderOptions> configureOptions)
        {
            CalraraFxNetCoreOptionalOptions.Add(calraraFxNetCoreOptions => calraraFxNetCoreOptions.AddAppHandlers(configureOptions));
            return this;
        }
        public ICalraraFxWebAppOptionalImplementations AddEnterprisePropertyFieldProvider(Action<IEnterprisePropertyFieldProviderOptions> configureOptions)
        {
            CalraraFxNetCoreOptionalOptions.Add(calraraFxNetCoreOptions => calraraFxNetCoreOptions.AddEnterprisePropertyFieldProvider(configureOptions));
            return this;
        }
        /// <summary>
        /// The service id is captured by value now and only reaches the NetCore layer when the
        /// optional list is replayed.
        /// </summary>
        public ICalraraFxWebAppOptionalImplementations SetCurrentServiceId(Guid serviceId)
        {
            CalraraFxNetCoreOptionalOptions.Add(calraraFxNetCoreOptions => calraraFxNetCoreOptions.SetCurrentServiceId(serviceId));
            return this;
        }
        public ICalraraFxWebAppOptionalImplementations ConfigureCalraraFx(Action<ICalraraFxOptionalImplementations> configureOptions)
        {
            CalraraFxNetCoreOptionalOptions.Add(calraraFxNetCoreOptions => calraraFxNetCoreOptions.ConfigureCalraraFx(configureOptions));
            return this;
        }

        /// <summary>
        /// Unlike AddCalraraAuthentication, this can pass optionalImplementations, which switches
        /// the NetCore authentication step from AddFxNetCoreAuthenticationFromWebApp to
        /// AddFxNetCoreAuthentication.
        /// </summary>
        public ICalraraFxWebAppOptionalImplementations ConfigureCalraraAuthentication(Action<CalraraAuthenticationOptions> configureOptions = null, Action<IFxAuthenticationRequiredImplementations> optionalImplementations = null)
        {
            this.AddFxWebAppAuthentication(configureOptions, optionalImplementations);
            return this;
        }

        public ICalraraFxWebAppOptionalImplementations ConfigureCalraraAuthorization(Action<CalraraAuthorizationOptions> configureOptions)
        {
            this.AddCalraraAuthorization(configureOptions);
            return this;
        }

        /// <summary>
        /// Forces includeAllControllers and requireAuthorizedByDefault to true; only the MVC setup
        /// and the JSON override come from the caller.
        /// </summary>
        public ICalraraFxWebAppOptionalImplementations ConfigureCalraraMvc(Action<MvcOptions> setupAction, Action<JsonOptions> manualJsonConfiguration = null)
        {
            this.AddCalraraMvc(setupAction, true, true, manualJsonConfiguration);
            return this;
        }

        /// <summary>
        /// The guard sits inside the queued action, so each call queues a new entry and the
        /// RunOneTimeOnly check happens when DoConfigurations runs it.
        /// </summary>
        public ICalraraFxWebAppEmptyConfigurationOptions AddCalraraFileResourceService()
        {
            DefaultOptions.Add(() =>
            {
                Config.RunOneTimeOnly(() =>
                {
                    Config.ConfigureServices(services =>
                    {
                        services.AddSingleton<ICalraraFileResourcesService, CalraraFileResourcesService>();
                    });
                });
            });
            return this;
        }

        public ICalraraFxWebAppEmptyConfigurationOptions AddCalraraReadinessCheck()
        {
            DefaultOptions.Add(() =>
            {
                Config.RunOneTimeOnly(() =>
                {
                    Config.ManuallyRegisterAssembyControllers().Add<CalraraReadinessController>();
                });
            });
            return this;
        }

        public ICalraraFxWebAppEmptyConfigurationOptions AddCalraraQueryableProperties()
        {
            DefaultOptions.Add(() =>
            {
                Config.RunOneTimeOnly(() =>
                {
                    Config.ManuallyRegisterAssembyControllers().Add<CalraraQueryablePropertiesController>();
                });
            });
            return this;
        }

        /// <summary>
        /// Queues a step that only registers a callback; the setting is read later, once the final
        /// configuration exists.
        /// </summary>
        public ICalraraFxWebAppEmptyConfigurationOptions AddCalraraContentSecurityPolicy()
        {
            DefaultOptions.Add(() =>
            {
                Config.RunOneTimeOnly(() =>
                {
                    // The callback receives the final configuration root, so the value comes from
                    // whatever sources are in place once configuration is built, not from what
                    // exists when this method runs.
                    Config.OnFinalConfigurationBuilt(cfgRoot =>
                    {
                        // Expected to hold a JSON array of strings. When the key is absent, Value
                        // is null and no content security policy is added at all.
                        var frameAncestors = cfgRoot.GetSection("CalraraAppSettings:CalraraEnvironmentSettings:AllowFrameAncestors").Value;

                        if (frameAncestors.IsNotNull())
                        {
                            // DeserializeObject throws JsonReaderException when the value isn't
                            // valid JSON, which surfaces inside the final-configuration callback.
                            var tmpAllowedSources = JsonConvert.DeserializeObject<List<string>>(frameAncestors);
                            var allowedSources = new List<string>();
                            foreach (var tmpAllowedSource in tmpAllowedSources)
                            {
                                var source = tmpAllowedSource;
                                // An entry that Is matches to "localhost" gets a port wildcard:
                                // ["localhost"] becomes ["localhost:*"], so the app can be framed
                                // from localhost on any port.
                                if (tmpAllowedSource.Is("localhost"))
                                    source = tmpAllowedSource + ":*";

                                // Skips entries that are null in the JSON array.
                                if (source.IsNotNull())
                                    allowedSources.Add(source);
                            }

                            Config.UseContentSecurityPolicy(builder =>
                            {
                                // The app's own origin is allowed as a frame ancestor in addition
                                // to every listed source.
                                builder.FrameAncestors.AllowSelf()
                                    .Allow(allowedSources);
                            });
                        }
                    });
                });
            });
            return this;
        }

        public ICalraraFxWebAppEmptyConfigurationOptions AddCalraraMvc(Action<MvcOptions> setupAction = null, bool includeAllControllers = true, bool requireAuthorizedByDefault = true, Action<JsonOptions> manualJsonConfiguration = null)
        {
            // Here the guard wraps the queueing itself, so RunOneTimeOnly decides at call time
            // whether this call's arguments are queued at all, unlike the methods that put the
            // guard inside the queued action.
            Config.RunOneTimeOnly(() =>
            {
                DefaultOptions.Add(() =>
                {
                    Config.ConfigureServices(services =>
                    {
                        var mvc = services.AddControllers();
                        // When false, the entry assembly is handed to ControllerFilter, which
                        // decides what that does to controller discovery.
                        if (!includeAllControllers)
                            ControllerFilter.AddFilterAssembly(Assembly.GetEntryAssembly());

                        mvc = mvc.AddMvcOptions(options =>
                        {
                            options.Conventions.Add(new CustomConfigureControllerModelConvention());
                            // Inserted at index 0 so MVC asks it before the built-in binder
                            // providers, which are tried in list order until one returns a binder.
                            options.ModelBinderProviders.Insert(0, new IntegerIdBaseModelBinderProvider());
                            if (requireAuthorizedByDefault)
                                options.Filters.Add(new AuthorizeFilter());

                            // Runs after the defaults above, so the caller's setup sees them and
                            // can change or remove them.
                            setupAction?.Invoke(options);
                        }).DoCalraraMvcConfigurations();
                        // With no manual JSON setup, Newtonsoft.Json is used with camel case for
                        // property and extension data names while dictionary keys keep their
                        // original casing. Supplying manualJsonConfiguration uses the
                        // System.Text.Json options instead, and Newtonsoft is not added.
                        if (manualJsonConfiguration.IsNull())
                            mvc.AddNewtonsoftJson(jsonOptions =>
                            {
                                jsonOptions.SerializerSettings.ContractResolver = new CamelCaseExceptDictionaryKeysResolver
                                {
                                    NamingStrategy =
                                    {
                                        ProcessExtensionDataNames = true,
                                        ProcessDictionaryKeys = false
                                    }
                                };
                            });
                        else
                            mvc.AddJsonOptions(manualJsonConfiguration);
                    });
                });
            });

            return this;
        }

        public ICalraraFxWebAppEmptyConfigurationOptions AddCalraraBundleHosting()
        {
            DefaultOptions.Add(() =>
            {
                Config.RunOneTimeOnly(() =>
                {
                    // The factory resolves its four dependencies from the provider it is given, so
                    // each must be registered by the time the singleton is first built.
                    Config.AddStartupSingleton().For<ICalraraBundledResourcesService>(serviceProvider => new CalraraBundledResourcesService(serviceProvider.GetRequiredService<Calrara.Fx.Caching.ICalraraMemoryCache>(), serviceProvider.GetRequiredService<IWebHostEnvironment>(), serviceProvider.GetRequiredService<ICalraraHostingEnvironment>(), serviceProvider.GetRequiredService<ILogger<CalraraBundledResourcesService>>()));
                    Config.ManuallyRegisterAssembyControllers().Add<CalraraBundleController>();
                });
            });

            return this;
        }

        public ICalraraFxWebAppEmptyConfigurationOptions AddCalraraFontHosting()
        {
            // Queues the file-resource step ahead of the controller step below, so it runs first
            // when the list is replayed.
            this.AddCalraraFileResourceService();
            DefaultOptions.Add(() =>
            {
                Config.RunOneTimeOnly(() =>
                {
                    Config.ManuallyRegisterAssembyControllers().Add<CalraraFontController>();
                });
            });

            return this;
        }

        public ICalraraFxWebAppEmptyConfigurationOptions AddCalraraImageHosting()
        {
            this.AddCalraraFileResourceService();
            DefaultOptions.Add(() =>
            {
                Config.RunOneTimeOnly(() =>
                {
                    Config.ManuallyRegisterAssembyControllers().Add<CalraraImageController>();
                });
            });

            return this;
        }

        public ICalraraFxWebAppEmptyConfigurationOptions AddFxWebAppBusinessServices()
        {
            DefaultOptions.Add(() =>
            {
                // The configuration object is created only when the queued action runs, after
                // every earlier DefaultOptions entry has been applied.
                var options = new BusinessServicesConfiguration(Config);
                options.AddImplementations();
            });
            
            return this;
        }
        public ICalraraFxWebAppEmptyConfigurationOptions AddFxWebAppDefault()
        {
            DefaultOptions.Add(() =>
            {
                var options = new BasicConfiguration(Config);
                options.AddImplementations();
            });
            
            return this;
        }
        public ICalraraFxWebAppEmptyConfigurationOptions AddFxWebAppSessionCacheState()
        {
            DefaultOptions.Add(() =>
            {
                var options = new SessionCacheStateConfiguration(Config);
                options.AddImplementations();
            });
            
            return this;
        }

        public ICalraraFxWebAppEmptyConfigurationOptions AddCalraraAuthentication(Action<CalraraAuthenticationOptions> configureOptions = null)
        {
            this.AddFxWebAppAuthentication(configureOptions);
            return this;
        }

        public ICalraraFxWebAppEmptyConfigurationOptions AddCalraraAuthorization(Action<CalraraAuthorizationOptions> configureOptions = null)
        {
            // As with AddCalraraMvc, the guard decides at call time whether the entry is queued,
            // and configureOptions is captured with it for replay.
            Config.RunOneTimeOnly(() =>
            {
                DefaultOptions.Add(() =>
                {
                    var options = new AuthorizationConfiguration(Config);
                    options.AddImplementations(configureOptions);
                });
            });

            return this;
        }
        
        public ICalraraFxWebAppEmptyConfigurationOptions AddCalraraFxNetCore(Action<ICalraraFxNetCoreRequiredImplementations> configureOptions, Action<ICalraraFxNetCoreOptionalImplementations> configureOptionalOptions = null)
        {
            DefaultOptions.Add(() =>
            {
                // Passes the caller's own actions straight through; the lists filled by the
                // optional methods are not involved here and are only replayed by
                // AddFxNetCoreDefault.
                Config.AddCalraraFxNetCore(configureOptions, configureOptionalOptions);
            });
            return this;
        }
        
        public ICalraraFxWebAppEmptyConfigurationOptions AddCalraraFxNetCoreWithEmptyOptions(Action<ICalraraFxNetCoreEmptyConfigurationOptions> configureOptions)
        {
            DefaultOptions.Add(() =>
            {
                Config.AddCalraraFxNetCoreWithEmptyOptions(configureOptions);
            });
            return this;
        }

        public ICalraraFxWebAppOptionalImplementations AddMediaPickerStorageProvider<TProviderContext, TImplementation>(Action<MediaPickerProviderOptions> optionsAction = null) where TProviderContext : Models.MediaPicker.MediaPickerStorageProviderContext, new() where TImplementation : class, Calrara.Fx.MediaPicker.StorageProvider.IMediaPickerStorageProvider
        {
            // Config.ConfigureServices is called at once here rather than from a queued action, so
            // these shared registrations do not wait for DoConfigurations.
            Config.RunOneTimeOnly(() =>
            {
                Config.ConfigureServices(services =>
                {
                    // The controller registration sits inside the services callback, so it happens
                    // whenever Config runs that callback.
                    Config.ManuallyRegisterAssembyControllers().Add<CalraraMediaPickerStorageController>();

                    // Wraps resolution of IMediaPickerService in a function, so the lookup happens
                    // within the same scope only when the file storage service invokes it.
                    services.AddScoped<IMediaPickerServiceResolverFunc>(sp =>
                        new IMediaPickerServiceResolverFunc(() => sp.GetRequiredService<IMediaPickerService>())
                    );
                    
                    // The service gets every IMediaPickerStorageContextProvider registration as a
                    // list, one entry for each AddMediaPickerStorageProvider call.
                    services.AddScoped<Calrara.Fx.MediaPicker.StorageProvider.IMediaPickerFileStorageService, MediaPickerFileStorageService>(sp => new MediaPickerFileStorageService(
                        sp.GetRequiredService<IMediaPickerServiceResolverFunc>(),
                        sp.GetServices<IMediaPickerStorageContextProvider>().ToList(),
                        sp.GetRequiredService<IImageProcessingService>(),
                        sp.GetRequiredService<Calrara.Fx.Tenant.ICalraraServices>(),
                        sp.GetRequiredService<Calrara.Fx.Caching.CalraraTargetedSynchronizedMemoryCache>()));
                });
            });
            
            // Outside the guard, so each call adds its own provider: calling this for two context
            // types yields two entries in the list given to MediaPickerFileStorageService.
            Config.ConfigureServices(services =>
            {
                services.AddScoped<IMediaPickerStorageContextProvider>(sp =>
                {
                    // TImplementation is built with ActivatorUtilities from the scope's provider
                    // only when the function is invoked, so it needs no registration of its own,
                    // but its constructor dependencies must be resolvable.
                    var storageProviderResolverFunc =  new IMediaPickerStorageProviderServiceResolverFunc(() => ActivatorUtilities.CreateInstance<TImplementation>(sp));
                    // A fresh options object is built and optionsAction run each time the scoped
                    // factory executes, that is once per scope that resolves the providers.
                    var options = new MediaPickerProviderOptions();
                    optionsAction?.Invoke(options);
                    return new MediaPickerStorageContextProvider<TProviderContext>(storageProviderResolverFunc, options);
                });
            });

            return this;
        }

        public ICalraraFxWebAppEmptyConfigurationOptions AddFxWebAppMediaPickerServices()
        {
            return this;
        }

        public ICalraraFxWebAppOptionalImplementations AddIdentityPropertyConverter<TConverter, TPropertyDefinition, TPropertyValue>()
            where TConverter : class, IPropertyConverter<TPropertyDefinition, TPropertyValue>
            where TPropertyDefinition : PropertyDefinition<TPropertyValue>, new()
            where TPropertyValue : PropertyValue, new()
        {
            // Queued in OptionalOptions, so it applies only after every DefaultOptions step has
            // run.
            OptionalOptions.Add(() =>
            {
                Config.ConfigureServices(services =>
                {
                    services.AddScoped<IPropertyConverter<TPropertyDefinition, TPropertyValue>, TConverter>();
                    // Forwards the non-generic interface to the generic registration, so within
                    // one scope both resolve to the same converter instance, which
                    // PropertyConverterService then sees through GetServices.
                    services.AddScoped<IPropertyConverter>(sp => sp.GetRequiredService<IPropertyConverter<TPropertyDefinition, TPropertyValue>>());
                });
                // Called once per converter added, relying on the guard and on TryAddScoped inside
                // to keep a single converter service registration.
                this.AddIdentityConversionService();
            });
            return this;
        }

        private void AddIdentityConversionService()
        {
            Config.RunOneTimeOnly(() =>
            {
                Config.ConfigureServices(services =>
                {
                    // TryAddScoped adds nothing when IPropertyConverterService is already
                    // registered. The converter list comes from a function, so GetServices runs
                    // only when the service invokes it.
                    services.TryAddScoped<IPropertyConverterService>(serviceProvider =>
                        new PropertyConverterService(serviceProvider.GetRequiredService<ILogger<PropertyConverterService>>(),
                            () => serviceProvider.GetServices<IPropertyConverter>().ToList()));
                });
            });
        }
        /// <summary>
        /// Queues the full default set, then applies it. AddFxNetCoreDefault comes last among the
        /// queueing calls so that the authentication entry pushed into CalraraFxNetCoreOptions by
        /// AddCalraraAuthentication is already in the list. The lambdas it passes enumerate the
        /// lists when they are invoked, not when they are created.
        /// </summary>
        internal ICalraraWebAppConfiguration DoDefaultConfigurations()
        {
            this.AddFxWebAppDefault();
            this.AddFxWebAppSessionCacheState();
            // Takes the parameterless defaults: all controllers, authorization required,
            // Newtonsoft JSON. If ConfigureCalraraMvc already ran, this call goes through the same
            // RunOneTimeOnly guard as that earlier call.
            this.AddCalraraMvc();
            // Besides queuing the authentication step, this pushes the NetCore authentication
            // entry that AddFxNetCoreDefault replays.
            this.AddCalraraAuthentication();
            this.AddCalraraAuthorization();
            this.AddCalraraReadinessCheck();
            this.AddCalraraFileResourceService();
            this.AddCalraraBundleHosting();
            // Font and image hosting each call AddCalraraFileResourceService again. The
            // RunOneTimeOnly inside that method is what keeps ICalraraFileResourcesService
            // registered once, even though the outer action is queued several times.
            this.AddCalraraFontHosting();
            this.AddCalraraImageHosting();
            this.AddCalraraContentSecurityPolicy();
            this.AddFxWebAppBusinessServices();
            this.AddCalraraQueryableProperties();
            this.AddFxNetCoreDefault();
            
            this.DoConfigurations();
            
            return Config;
        }
        
        /// <summary>
        /// Runs only what callers queued: no defaults are added, and the two CalraraFxNetCore lists
        /// are not forwarded to Config.
        /// </summary>
        internal ICalraraWebAppConfiguration DoEmptyConfigurations()
        {
            this.DoConfigurations();

            return Config;
        }

        /// <summary>
        /// DefaultOptions run in insertion order, then OptionalOptions. A queued action must not
        /// append to the list being iterated, since changing a List during foreach throws
        /// InvalidOperationException.
        /// </summary>
        private void DoConfigurations()
        {
            foreach (var defaultOption in DefaultOptions)
                defaultOption.Invoke();
            foreach (var optionalOption in OptionalOptions)
                optionalOption.Invoke();
        }
        /// <summary>
        /// Not queued: it calls Config.AddCalraraFxNetCore directly when DoDefaultConfigurations
        /// reaches it, before DoConfigurations runs any DefaultOptions step.
        /// </summary>
        private void AddFxNetCoreDefault()
        {
            Config.AddCalraraFxNetCore(options =>
            {
                foreach (var calraraFxNetCoreOption in CalraraFxNetCoreOptions)
                    calraraFxNetCoreOption(options);
            }, optionalOptions =>
            {
                // AddCalraraDataMigrationsHistory is applied ahead of every collected optional
                // entry.
                optionalOptions.AddCalraraDataMigrationsHistory();
                foreach (var calraraFxNetCoreOptionalOption in CalraraFxNetCoreOptionalOptions)
                    calraraFxNetCoreOptionalOption(optionalOptions);
            });
        }
        /// <summary>
        /// Both effects sit inside one guard: the NetCore required entry and the queued
        /// AuthenticationConfiguration step are added together or not at all.
        /// </summary>
        private void AddFxWebAppAuthentication(Action<CalraraAuthenticationOptions> configureOptions = null, Action<IFxAuthenticationRequiredImplementations> configureOptionalOptions = null)
        {
            Config.RunOneTimeOnly(() =>
            {
                // Starts with AddFxNetCoreAuthenticationFromWebApp; when configureOptionalOptions
                // is given, AddFxNetCoreAuthentication with those options replaces it, so only one
                // of the two is added per guarded run.
                var options = new Action<ICalraraFxNetCoreRequiredImplementations>(options => { options.AddFxNetCoreAuthenticationFromWebApp(); });
                if (configureOptionalOptions != null)
                    options = (new Action<ICalraraFxNetCoreRequiredImplementations>(options => { options.AddFxNetCoreAuthentication(configureOptionalOptions); }));
                CalraraFxNetCoreOptions.Add(options);

                // configureOptions is captured now and applied to a new
                // AuthenticationConfiguration when DoConfigurations runs this step.
                DefaultOptions.Add(() =>
                {
                    var auth = new AuthenticationConfiguration(Config);
                    auth.AddImplementations(configureOptions);
                });
            });
        }
        
        /// <summary>
        /// Like the other pass-through methods, this takes effect only when AddFxNetCoreDefault
        /// replays the optional list.
        /// </summary>
        public ICalraraFxWebAppOptionalImplementations AddCalraraIdentitySynchronizationCapabilities()
        {
            CalraraFxNetCoreOptionalOptions.Add(calraraFxNetCoreOptions => calraraFxNetCoreOptions.AddCalraraIdentitySynchronizationCapabilities());
            return this;
        }
        public ICalraraFxWebAppOptionalImplementations AddCalraraIdentityPropertyConversionCapabilities()
        {
            CalraraFxNetCoreOptionalOptions.Add(calraraFxNetCoreOptions => calraraFxNetCoreOptions.AddCalraraIdentityPropertyConversionCapabilities());
            return this;
        }
    }
}
