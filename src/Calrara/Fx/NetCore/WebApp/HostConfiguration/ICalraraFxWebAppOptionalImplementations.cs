using System.Net.Http;
using Calrara.Fx.Models.FileStorage;
using Calrara.Fx.Models.VersionedData;
using Calrara.Fx.NetCore.HostConfiguration;
using Calrara.Fx.NetCore.FileStorage;
using Calrara.Fx.HostConfiguration.ConfiguredImplementations;
using Calrara.Fx.Models.MediaPicker;
using Calrara.Fx.MediaPicker.StorageProvider;
using System;
using Calrara.Fx.NetCore.VersionedData;
using Calrara.Fx.NetCore.WebApp.Security;
using Calrara.Fx.Models.Properties.Primititives;
using Calrara.Fx.Models.Properties;
using Microsoft.AspNetCore.Mvc;

namespace Calrara.Fx.NetCore.WebApp.HostConfiguration
{
  /// <summary>
  /// Optional registrations applied on top of the default web app setup. Every method returns the
  /// builder for chaining.
  /// </summary>
  public interface ICalraraFxWebAppOptionalImplementations : Calrara.Fx.HostConfiguration.ICalraraFxOptionalOptionsProvider<ICalraraFxWebAppOptionalImplementations>, ICalraraFxNetCoreOptionalImplementationsBase<ICalraraFxWebAppOptionalImplementations>
  {
    /// <summary>
    /// Add Calrara authentication, can override settings that was configured in ICalraraFxWebAppEmptyConfigurationOptions configuration
    /// </summary>
    ICalraraFxWebAppOptionalImplementations ConfigureCalraraAuthentication(Action<CalraraAuthenticationOptions> configureOptions = null, Action<IFxAuthenticationRequiredImplementations> optionalImplementations = null);

    /// <summary>
    /// Add Calrara authorization (uses CalraraAuthorizationPolicyProvider, CalraraAuthorizationHandler and AuthorizationPolicyJsonConfiguration), can override settings that was configured in ICalraraFxWebAppEmptyConfigurationOptions configuration
    /// </summary>
    ICalraraFxWebAppOptionalImplementations ConfigureCalraraAuthorization(Action<CalraraAuthorizationOptions> configureOptions);
    
    /// <summary>
    /// Adds the Default<Action<MVCOptions>>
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
    /// <param name="manualJsonConfiguration">
    /// With this action you can create your own configuration based on the current asp.net core JsonOptions.
    /// Set ConfigureCalraraMvc(Action<MvcOptions> = null) to AddCalraraFxWebApp() for the same effect.
    /// </param>
    ICalraraFxWebAppOptionalImplementations ConfigureCalraraMvc(Action<MvcOptions> setupAction, Action<JsonOptions> manualJsonConfiguration = null);

    /// <summary>
    /// Adds the following to the service collection
    /// Requires <IVersionedDataTypePermissionHandler></IVersionedDataTypePermissionHandler>
    /// IVersionedDataTypePermissionHandler 
    /// IVersionedDataTypeProperties
    /// TypeDefinitionIdentifier 
    /// Adds MetaModelPermissionChecker as IMetaModelPermissionChecker
    /// IMetaModelProvider<MetaModel>
    /// IMetaModelProvider<PropertyType>
    /// IMetaModelProvider<Definition>
    /// IVersionedDataTypeSecretStorage
    /// IVersionedDataTypeStorageCapitabilities<TVersionedDataType>
    /// IVersionedDataPermissionCheckerCapability<TVersionedDataType>
    /// IVersionedDataNamingProvider<TVersionedDataType>
    /// IVersionedDataTypeMetaModelProvider<TVersionedDataType>
    /// IVersionedDataTypeStorageProviderCapability<TVersionedDataType>
    /// IVersionedDataTypePropertiesConverterProvider<TVersionedDataType>
    /// IVersionedDataTypeReadRepository<TVersionedDataType>
    /// IVersionedDataTypeWriteRepository<TVersionedDataType>
    /// ScopedCache<RootType, dynamic, dynamic>
    /// ScopedCache<TVersionedDataType, TVersionedDataType, TVersionedDataType>
    /// MetaModelService<TMetaModelTypeDefinition>
    /// xResolver fixes for conflicting interfaces
    /// </summary>
    /// <param name="sqlResourceId"> An GUID identifier for where the sql is at </param>
    /// <returns>The ICalraraFxWebAppOptionalImplementations to continue building system</returns>
    ICalraraFxWebAppOptionalImplementations AddVersionedDataStorageCapabilities<TVersionedDataType, TPermissionCheckerImpl>(Guid sqlResourceId)
      where TVersionedDataType : DataToVersion, new()
      where TPermissionCheckerImpl : class, IVersionedDataTypePermissionHandler<TVersionedDataType>;

    /// <summary>
    /// Adds a Primitive Creator for property definitions2
    /// </summary>
    ICalraraFxWebAppOptionalImplementations AddPropertyPrimitiveCreator<TCreator, TPropertyDefinition, TPropertyValue>()
      where TCreator : class, IPropertyDefinitionPrimitiveCreator<TPropertyDefinition, TPropertyValue>
      where TPropertyDefinition : PropertyDefinition<TPropertyValue>, new()
      where TPropertyValue : PropertyValue, new();

    /// <summary>
    /// Add support for versioned data of the given type
    /// Requires <IVersionedDataTypePermissionHandler></IVersionedDataTypePermissionHandler>
    /// </summary>
    /// <param name="sqlResourceId">An unique identifier for where the folder is where Naming.cs + Queries are located </param>
    /// <param name="addWebApiController"> By default this is set to true
    /// if this api controller is meant to be used by different consumers,
    /// you can pick which controllers to use by setting addWebApiController false
    /// and you can include specific controllers</param>
    /// <returns>The ICalraraFxWebAppOptionalImplementations to continue building system</returns>
    ICalraraFxWebAppOptionalImplementations AddVersionedDataStorageCapabilities<TVersionedDataType, TPermissionCheckerImpl>(Guid sqlResourceId, bool addWebApiController = true)
      where TVersionedDataType : DataToVersion, new()
      where TPermissionCheckerImpl : class, IVersionedDataTypePermissionHandler<TVersionedDataType>;

    /// <summary>
    /// Adds the interface IFileStorageService<typeparam name="TFileMetadataType"></typeparam>
    /// and defining sqlresourceid 
    /// Pick your own storageprovider since all securety is offloaded to the consumer of the façade. (IFileStorageProvider<typeparam name="TFileMetadataType"></typeparam>)
    /// Requires IFileMetadataTypePermissionHandler implementation
    /// </summary>
    /// <param name="sqlResourceId"> An GUID identifier for where the sql is at </param>
    /// <returns> The ICalraraFxWebAppOptionalImplementations to continue building system</returns>
    ICalraraFxWebAppOptionalImplementations AddFileStorageProvider<TFileMetadataType, TFileStorageProviderImpl>(Guid sqlResourceId)
      where TFileMetadataType : FileMetadata, new()
      where TFileStorageProviderImpl : class, IFileStorageProvider<TFileMetadataType>;

    /// <summary>
    /// Adds IMediaPickerStorageProvider and registers the provider to it, 
    /// this support multiple implementations of different context.
    /// So you can support an API descriptor that supports both Azure and AWS sharepoint, 
    /// but still needs to distinguish on what you are signin into.
    /// </summary>
    /// <returns>The ICalraraFxWebAppOptionalImplementations to continue building system</returns>
    ICalraraFxWebAppOptionalImplementations AddMediaPickerStorageProvider<TProviderContext, TImplementation>(Action<MediaPickerProviderOptions> optionsAction = null)
      where TProviderContext : MediaPickerStorageProviderContext, new()
      where TImplementation : class, IMediaPickerStorageProvider;
    
    /// <summary>
    /// Adds a scoped IPropertyConverter that is used by IPropertyConverterProvider to handle conversions between identity and display values.
    /// </summary>
    /// <typeparam name="TConverter">Type of the converter</typeparam>
    /// <typeparam name="TPropertyDefinition">Type of property definition handled by this converter</typeparam>
    /// <typeparam name="TPropertyValue">Type of property value handled by this converter</typeparam>
    ICalraraFxWebAppOptionalImplementations AddIdentityPropertyConverter<TConverter, TPropertyDefinition, TPropertyValue>()
      where TConverter : class, IPropertyConverter<TPropertyDefinition, TPropertyValue>
      where TPropertyDefinition : PropertyDefinition<TPropertyValue>, new()
      where TPropertyValue : PropertyValue, new();
  }
}
