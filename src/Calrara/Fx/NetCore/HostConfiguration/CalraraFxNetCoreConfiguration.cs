/*
 * Collects the registrations of the .NET Core layer and hands each of them to
 * Config.ConfigureServices as a lambda. The class implements every option interface of the layer.
 * Because of that, each fluent method returns this same instance typed as the next step, and
 * callbacks such as AddFxNetCoreAuthentication and ConfigureCalraraFx receive it too. Handler
 * option objects are created and filled right away, then registered as singleton instances.
 * Storage methods take a SQL resource id, which picks the SQLite connection string through
 * SqlResourceDatabase when a context or service is resolved.
 */
using Calrara.Fx.Caching;
using Calrara.Fx.Contexts;
using Calrara.Fx.Contexts.Scoped;
using Calrara.Fx.HostConfiguration;
using Calrara.Fx.HostConfiguration.ConfiguredImplementations;
using Calrara.Fx.ImageProcessing;
using Calrara.Fx.MediaPicker;
using Calrara.Fx.MediaPicker.Internal;
using Calrara.Fx.Models.AppSettings;
using Calrara.Fx.Models.Deployments;
using Calrara.Fx.Models.FileStorage;
using Calrara.Fx.Models.Post;
using Calrara.Fx.Models.Properties;
using Calrara.Fx.Models.Properties.Primititives;
using Calrara.Fx.Models.VersionedData;
using Calrara.Fx.MultilingualTexts;
using Calrara.Fx.NetCore.Apps;
using Calrara.Fx.NetCore.Data;
using Calrara.Fx.NetCore.EnterpriseProperties;
using Calrara.Fx.NetCore.EnterpriseProperties.Services;
using Calrara.Fx.NetCore.Features;
using Calrara.Fx.NetCore.Features.TargetResolvers;
using Calrara.Fx.NetCore.FileStorage;
using Calrara.Fx.NetCore.Hosting;
using Calrara.Fx.NetCore.ImageProcessing;
using Calrara.Fx.NetCore.MediaPicker;
using Calrara.Fx.NetCore.Post;
using Calrara.Fx.NetCore.PropertyConversion;
using Calrara.Fx.NetCore.Repositories.Post;
using Calrara.Fx.NetCore.Services;
using Calrara.Fx.NetCore.VersionedData;
using Calrara.Fx.Tenant;
using Calrara.Fx.Users;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;

namespace Calrara.Fx.NetCore.HostConfiguration
{
    /// <summary>
    /// The .NET Core layer's options: each call queues its registrations on the configuration.
    /// </summary>
    internal class CalraraFxNetCoreConfiguration : ICalraraFxNetCoreRequiredImplementations, ICalraraFxNetCoreOptionalImplementations, ICalraraFxNetCoreEmptyConfigurationOptions, IFxAuthenticationRequiredImplementations, ICalraraFxOptionalImplementations
    {
        /// <summary>
        /// The shared host configuration that every method of this class queues its registrations
        /// on.
        /// </summary>
        private ICalraraNetStandardConfiguration Config { get; }

        public CalraraFxNetCoreConfiguration(ICalraraNetStandardConfiguration config)
        {
            Config = config;
        }

        /// <summary>
        /// The services every .NET Core host of the framework relies on, registered once.
        /// </summary>
        internal void AddDefaults()
        {
            Config.RunOneTimeOnly(() =>
            {
                Config.ConfigureServices(services =>
                {
                    // These registrations sit inside the one-time block, so building a second
                    // configuration over the same Config does not add them twice.
                    services.AddMemoryCache();
                    services.AddHttpContextAccessor();
                    services.AddSingleton<ICalraraHostingEnvironment, CalraraHostingEnvironment>();
                    services.AddSingleton<IMimeTypeUtilService, MimeTypeUtilService>();
                    services.AddSingleton<ICalraraMemoryCache, CalraraMemoryCache>();
                    services.AddSingleton<ILogFileService, LogFileService>();
                    // A factory, so the environment is read when the definition is first resolved.
                    // SetCurrentServiceId adds a later registration, and a single resolve returns
                    // the last registration.
                    services.AddSingleton<ICalraraServiceDefinition>(_ => CalraraServiceDefinition.FromEnvironment());
                    services.AddSingleton<ICalraraServices, CalraraServices>();

                    services.AddScoped<ICalraraContext, CalraraContext>();
                    services.AddScoped<ICalraraAuthenticationContext, CalraraAuthenticationContext>();
                    // The concrete type is registered first. The interface then forwards to it, so
                    // both resolve to the same instance within a scope.
                    services.AddScoped<CalraraScopedContext>();
                    services.AddScoped<ICalraraScopedContext>(sp => sp.GetRequiredService<CalraraScopedContext>());
                    services.AddScoped<IScopedContextResolver, ScopedContextResolver>();
                    services.AddScoped<IMultilingualHelper, MultilingualHelper>();
                    services.AddScoped<IFeatureTargetResolverFactory, FeatureTargetResolverFactory>();
                    services.AddScoped<QueryableEnterprisePropertyDbContext>();
                    services.AddScoped<IQueryableEnterprisePropertyService, QueryableEnterprisePropertyService>();

                    // Each options type is bound to its own section under CalraraAppSettings, so a
                    // key missing there leaves that property at its default.
                    services.AddOptions<CalraraServicesDnsSettings>().BindConfiguration("CalraraAppSettings:CalraraServicesDnsSettings");
                    services.AddOptions<CalraraEncryptionSettings>().BindConfiguration("CalraraAppSettings:CalraraEncryptionSettings");

                    // Media picker: image records in the service's own database (ConnectionStrings:{service id}).
                    services.AddSingleton<ICalraraSynchronizedMemoryCache, CalraraSynchronizedMemoryCache>();
                    // Wraps the same singleton synchronized cache instance that is registered just
                    // above.
                    services.AddSingleton(sp => new CalraraTargetedSynchronizedMemoryCache(sp.GetRequiredService<ICalraraSynchronizedMemoryCache>()));
                    services.AddSingleton<IImageProcessingService, ImageProcessingService>();
                    services.AddOptions<MediaPickerSettings>().BindConfiguration("CalraraAppSettings:MediaPickerSettings");
                    // The connection string uses the id of ICalraraServices.Current and is built
                    // each time the context options are built, so it follows whichever service
                    // definition is registered last.
                    services.AddDbContext<MediaPickerDbContext>((sp, options) => options.UseSqlite(
                        SqlResourceDatabase.GetConnectionString(sp.GetRequiredService<IConfiguration>(), sp.GetRequiredService<ICalraraServices>().Current.Id)));
                    // Both interfaces forward to the one scoped MediaPickerService, so they share
                    // its state within a scope.
                    services.AddScoped<MediaPickerService>();
                    services.AddScoped<IMediaPickerService>(sp => sp.GetRequiredService<MediaPickerService>());
                    services.AddScoped<IInternalMediaPickerService>(sp => sp.GetRequiredService<MediaPickerService>());
                });
            });
        }

        /// <summary>
        /// The callback works on this same object through the authentication interface; the
        /// required-implementations view is then returned so chaining can go on.
        /// </summary>
        public ICalraraFxNetCoreRequiredImplementations AddFxNetCoreAuthentication(Action<IFxAuthenticationRequiredImplementations> configureOptions)
        {
            configureOptions(this);
            return this;
        }

        /// <summary>
        /// One scoped instance serves as both the token provider and the encryption provider within
        /// a scope.
        /// </summary>
        public IFxAuthenticationRequiredImplementations AddUserTokenProvider<TUserTokenProvider>() where TUserTokenProvider : class, ICalraraUserTokenProvider, IEncryptionUserTokenProvider
        {
            Config.ConfigureServices(services =>
            {
                services.AddScoped<TUserTokenProvider>();
                services.AddScoped<ICalraraUserTokenProvider>(sp => sp.GetRequiredService<TUserTokenProvider>());
                services.AddScoped<IEncryptionUserTokenProvider>(sp => sp.GetRequiredService<TUserTokenProvider>());
            });
            return this;
        }

        /// <summary>
        /// configureOptions is invoked without a null check, so it must not be null here, unlike in
        /// AddAppHandlers.
        /// </summary>
        public ICalraraFxNetCoreOptionalImplementations AddFeatureHandlers(Action<IFeatureProviderOptions> configureOptions)
        {
            var options = new FeatureProviderOptions();
            configureOptions(options);
            // The type argument is inferred from the variable, so the singleton is registered as
            // FeatureProviderOptions.
            Config.ConfigureServices(services => services.AddSingleton(options));
            return this;
        }

        public ICalraraFxNetCoreOptionalImplementations ReplicateOwnPermissionToLocalDatabase<IPermissionsChangedListenerImpl, DatabaseContext>()
            where IPermissionsChangedListenerImpl : class
            where DatabaseContext : class
        {
            Config.ConfigureServices(services =>
            {
                services.AddScoped<IPermissionsChangedListenerImpl>();
                // A context registered by AddDbContext stays as it is.
                services.TryAddScoped<DatabaseContext>();
            });
            return this;
        }

        public ICalraraFxNetCoreOptionalImplementations AddPostProvider<TPostType, TPostContext, TPostProviderImpl, TPostEmailHandlerImpl>(Guid sqlResourceId)
            where TPostType : PostBaseWithContext<TPostContext>, new()
            where TPostContext : PostBaseContext, new()
            where TPostProviderImpl : DatabasePostStorageProvider<TPostType, TPostContext>, IPostService<TPostContext>
            where TPostEmailHandlerImpl : class, IPostEmailHandler<TPostType, TPostContext>, new()
        {
            Config.ConfigureServices(services =>
            {
                // The email handler is built once, when the registration runs, and that one
                // instance is shared as a singleton.
                services.AddSingleton<IPostEmailHandler<TPostType, TPostContext>>(new TPostEmailHandlerImpl());
                services.AddScoped<IPostService<TPostContext>>(sp =>
                {
                    // ActivatorUtilities fills the constructor from the scope's services.
                    // Initialize then gets the provider and the SQL resource id before the
                    // provider is handed out.
                    var provider = ActivatorUtilities.CreateInstance<TPostProviderImpl>(sp);
                    provider.Initialize(sp, sqlResourceId);
                    return provider;
                });
            });
            return this;
        }

        /// <summary>
        /// Without a SQL resource id, the provider is registered by type and Initialize is never
        /// called.
        /// </summary>
        public ICalraraFxNetCoreOptionalImplementations AddPostProvider<TPostType, TPostContext, TPostProviderImpl, TPostEmailHandlerImpl>()
            where TPostType : PostBaseWithContext<TPostContext>, new()
            where TPostContext : PostBaseContext, new()
            where TPostProviderImpl : class, IPostStorageProvider<TPostType, TPostContext>, IPostService<TPostContext>
            where TPostEmailHandlerImpl : class, IPostEmailHandler<TPostType, TPostContext>, new()
        {
            Config.ConfigureServices(services =>
            {
                services.AddSingleton<IPostEmailHandler<TPostType, TPostContext>>(new TPostEmailHandlerImpl());
                services.AddScoped<IPostService<TPostContext>, TPostProviderImpl>();
            });
            return this;
        }

        public ICalraraFxNetCoreOptionalImplementations AddAppHandlers(Action<IAppProviderOptions> configureOptions)
        {
            var options = new AppProviderOptions();
            // A null callback is allowed; the empty options are still registered.
            configureOptions?.Invoke(options);
            Config.ConfigureServices(services => services.AddSingleton<IAppProviderOptions>(options));
            return this;
        }

        public ICalraraFxNetCoreOptionalImplementations AddEnterprisePropertyFieldProvider(Action<IEnterprisePropertyFieldProviderOptions> configureOptions)
        {
            var options = new EnterprisePropertyFieldProviderOptions();
            // A null callback is allowed here too, so the registration always happens with at
            // least empty options.
            configureOptions?.Invoke(options);
            Config.ConfigureServices(services => services.AddSingleton<IEnterprisePropertyFieldProviderOptions>(options));
            return this;
        }

        /// <summary>
        /// Registered after the defaults, so this id replaces the one from the environment.
        /// </summary>
        public ICalraraFxNetCoreOptionalImplementations SetCurrentServiceId(Guid serviceId)
        {
            // The definition is built immediately with the given id, unlike the default
            // registration, which reads the environment.
            Config.ConfigureServices(services => services.AddSingleton<ICalraraServiceDefinition>(new CalraraServiceDefinition(serviceId)));
            return this;
        }

        public ICalraraFxNetCoreOptionalImplementations AddCalraraIdentitySynchronizationCapabilities()
        {
            // Returns this without registering anything.
            return this;
        }

        /// <summary>
        /// The converters are gathered when the service asks for them, so later ones are included.
        /// </summary>
        public ICalraraFxNetCoreOptionalImplementations AddCalraraIdentityPropertyConversionCapabilities()
        {
            // TryAddScoped keeps an already registered converter service, so calling this twice
            // registers one service. The lambda lists the scope's IPropertyConverter registrations
            // each time it is invoked.
            Config.ConfigureServices(services => services.TryAddScoped<IPropertyConverterService>(sp =>
                new PropertyConverterService(sp.GetRequiredService<ILogger<PropertyConverterService>>(), () => sp.GetServices<IPropertyConverter>().ToList())));
            return this;
        }

        public ICalraraFxNetCoreOptionalImplementations ConfigureCalraraFx(Action<ICalraraFxOptionalImplementations> configureOptions)
        {
            // The callback gets this same instance through the framework-wide optional interface.
            configureOptions?.Invoke(this);
            return this;
        }

        public ICalraraFxNetCoreOptionalImplementations AddPropertyPrimitiveCreator<TCreator, TPropertyDefinition, TPropertyValue>()
            where TCreator : class, IPropertyDefinitionPrimitiveCreator<TPropertyDefinition, TPropertyValue>
            where TPropertyDefinition : PropertyDefinition<TPropertyValue>, new()
            where TPropertyValue : PropertyValue, new()
        {
            // AddScoped appends, so registering two creators for the same definition and value
            // types keeps both, and a single resolve returns the last one.
            Config.ConfigureServices(services => services.AddScoped<IPropertyDefinitionPrimitiveCreator<TPropertyDefinition, TPropertyValue>, TCreator>());
            return this;
        }

        public ICalraraFxNetCoreOptionalImplementations AddVersionedDataStorageCapabilities<TVersionedDataType, TPermissionCheckerImpl>(Guid sqlResourceId)
            where TVersionedDataType : DataToVersion, new()
            where TPermissionCheckerImpl : class, IVersionedDataTypePermissionHandler<TVersionedDataType>
        {
            Config.ConfigureServices(services =>
            {
                // One context type per versioned data type. The connection string is looked up
                // from IConfiguration whenever the context options are built.
                services.AddDbContext<VersionedDataDbContext<TVersionedDataType>>((sp, options) =>
                    options.UseSqlite(SqlResourceDatabase.GetConnectionString(sp.GetRequiredService<IConfiguration>(), sqlResourceId)));
                services.AddScoped<IVersionedDataTypePermissionHandler<TVersionedDataType>, TPermissionCheckerImpl>();
                services.AddScoped<IVersionedDataService<TVersionedDataType>, VersionedDataStorageService<TVersionedDataType>>();
            });
            return this;
        }

        public ICalraraFxNetCoreOptionalImplementations AddFileStorageProvider<TFileMetadataType, TFileStorageProviderImpl>(Guid sqlResourceId)
            where TFileMetadataType : FileMetadata, new()
            where TFileStorageProviderImpl : class, IFileStorageProvider<TFileMetadataType>
        {
            Config.ConfigureServices(services =>
            {
                services.AddScoped<IFileStorageProvider<TFileMetadataType>, TFileStorageProviderImpl>();
                // A factory is needed because the service also takes the SQL resource id. It is
                // built per scope with that scope's provider, so its context options are rebuilt
                // for each scope.
                services.AddScoped<IFileStorageService<TFileMetadataType>>(sp => new FileStorageService<TFileMetadataType>(
                    sp.GetRequiredService<IFileStorageProvider<TFileMetadataType>>(), sp.GetRequiredService<IConfiguration>(), sqlResourceId));
            });
            return this;
        }

        public ICalraraFxNetCoreOptionalImplementations AddCalraraDataMigrationsHistory()
        {
            // Returns this without registering anything.
            return this;
        }
    }
}
