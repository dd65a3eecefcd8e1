/*
 * Declares the optional registrations shared across layers. TReturn lets each layer return its own
 * option interface, so chained calls keep that layer's extra methods.
 */
using Calrara.Fx.Models.Post;
using Calrara.Fx.NetCore.Apps;
using Calrara.Fx.NetCore.EnterpriseProperties;
using Calrara.Fx.NetCore.Features;
using Calrara.Fx.NetCore.Post;
using Calrara.Fx.NetCore.Repositories.Post;
using System;

namespace Calrara.Fx.NetCore.HostConfiguration
{
    /// <summary>
    /// Optional implementations shared by the .NET Core layer and the layers above it.
    /// </summary>
    public interface ICalraraFxNetCoreOptionalImplementationsBase<TReturn>
    {
        TReturn AddFeatureHandlers(Action<IFeatureProviderOptions> configureOptions);

        /// <summary>
        /// Both names are type parameters. The listener is registered scoped, and the context is
        /// only added if no DatabaseContext registration exists yet.
        /// </summary>
        TReturn ReplicateOwnPermissionToLocalDatabase<IPermissionsChangedListenerImpl, DatabaseContext>()
            where IPermissionsChangedListenerImpl : class
            where DatabaseContext : class;

        /// <summary>
        /// With a SQL resource id, the provider must derive from DatabasePostStorageProvider, which
        /// receives that id when it is created.
        /// </summary>
        TReturn AddPostProvider<TPostType, TPostContext, TPostProviderImpl, TPostEmailHandlerImpl>(Guid sqlResourceId)
            where TPostType : PostBaseWithContext<TPostContext>, new()
            where TPostContext : PostBaseContext, new()
            where TPostProviderImpl : DatabasePostStorageProvider<TPostType, TPostContext>, IPostService<TPostContext>
            where TPostEmailHandlerImpl : class, IPostEmailHandler<TPostType, TPostContext>, new();

        /// <summary>
        /// Without an id, any class implementing both provider interfaces can be used, and it is
        /// registered directly by type.
        /// </summary>
        TReturn AddPostProvider<TPostType, TPostContext, TPostProviderImpl, TPostEmailHandlerImpl>()
            where TPostType : PostBaseWithContext<TPostContext>, new()
            where TPostContext : PostBaseContext, new()
            where TPostProviderImpl : class, IPostStorageProvider<TPostType, TPostContext>, IPostService<TPostContext>
            where TPostEmailHandlerImpl : class, IPostEmailHandler<TPostType, TPostContext>, new();

        TReturn AddAppHandlers(Action<IAppProviderOptions> configureOptions);

        TReturn AddEnterprisePropertyFieldProvider(Action<IEnterprisePropertyFieldProviderOptions> configureOptions);

        /// <summary>
        /// The id given here takes precedence over the one read from the environment when the
        /// service definition is resolved.
        /// </summary>
        TReturn SetCurrentServiceId(Guid serviceId);

        TReturn AddCalraraIdentitySynchronizationCapabilities();

        TReturn AddCalraraIdentityPropertyConversionCapabilities();
    }
}
