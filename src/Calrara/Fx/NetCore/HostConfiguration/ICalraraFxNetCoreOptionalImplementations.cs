/*
 * Declares the .NET Core layer's own optional registrations. It joins the base options shared with
 * other layers and the framework-wide optional options provider, all typed to return this
 * interface so calls chain.
 */
using Calrara.Fx.HostConfiguration;
using Calrara.Fx.Models.FileStorage;
using Calrara.Fx.Models.Properties;
using Calrara.Fx.Models.Properties.Primititives;
using Calrara.Fx.Models.VersionedData;
using Calrara.Fx.NetCore.FileStorage;
using Calrara.Fx.NetCore.VersionedData;
using System;

namespace Calrara.Fx.NetCore.HostConfiguration
{
    /// <summary>
    /// Optional implementations of the .NET Core layer.
    /// </summary>
    public interface ICalraraFxNetCoreOptionalImplementations : ICalraraFxNetCoreOptionalImplementationsBase<ICalraraFxNetCoreOptionalImplementations>, ICalraraFxOptionalOptionsProvider<ICalraraFxNetCoreOptionalImplementations>
    {
        ICalraraFxNetCoreOptionalImplementations AddPropertyPrimitiveCreator<TCreator, TPropertyDefinition, TPropertyValue>()
            where TCreator : class, IPropertyDefinitionPrimitiveCreator<TPropertyDefinition, TPropertyValue>
            where TPropertyDefinition : PropertyDefinition<TPropertyValue>, new()
            where TPropertyValue : PropertyValue, new();

        /// <summary>
        /// sqlResourceId picks the database the versioned data context connects to.
        /// </summary>
        ICalraraFxNetCoreOptionalImplementations AddVersionedDataStorageCapabilities<TVersionedDataType, TPermissionCheckerImpl>(Guid sqlResourceId)
            where TVersionedDataType : DataToVersion, new()
            where TPermissionCheckerImpl : class, IVersionedDataTypePermissionHandler<TVersionedDataType>;

        /// <summary>
        /// The metadata type needs a parameterless constructor, because the service builds an
        /// instance to read its owning service id.
        /// </summary>
        ICalraraFxNetCoreOptionalImplementations AddFileStorageProvider<TFileMetadataType, TFileStorageProviderImpl>(Guid sqlResourceId)
            where TFileMetadataType : FileMetadata, new()
            where TFileStorageProviderImpl : class, IFileStorageProvider<TFileMetadataType>;

        /// <summary>
        /// The implementation shown returns the configuration without adding any registration.
        /// </summary>
        ICalraraFxNetCoreOptionalImplementations AddCalraraDataMigrationsHistory();
    }
}
