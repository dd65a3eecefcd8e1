using Calrara.Fx.Example.Posts;
using Calrara.Fx.Example.MediaPicker;
using Calrara.Fx.HostConfiguration.Extensions;
using Calrara.Fx.NetCore.HostConfiguration;
using Calrara.Fx.NetCore.WebApp.Controllers.MediaPicker;
using Calrara.Fx.NetCore.WebApp.Hosting;
using Calrara.Fx.Stubs;

namespace Calrara.Fx.Example
{
    /// <summary>
    /// The shortest Calrara web app: the full default configuration, plus the stand-ins for the
    /// platform's remote services and the data types and providers that a caller hands in.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// This service's id.
        /// </summary>
        public static readonly Guid ServiceId = new Guid("9a3e5c71-2b4d-4e8f-a6c0-1d2e3f4a5b6c");

        public static void Main(string[] args)
        {
            CreateHost(args).Run();
        }

        public static IHostConfigurator CreateHost(string[] args)
        {
            return new CalraraHostBuilder(args).ConfigureCalraraFx((config, logger) =>
            {
                config.ConfigureServices(services => services.AddCalraraStandIns());
                config.AddCalraraFxWebApp(options => options
                    .SetCurrentServiceId(ServiceId)
                    .AddPostProvider<Comment, CommentContext, CommentStorageProvider, CommentEmailHandler>(CommentStorageProvider.SqlResourceId)
                    .AddFeatureHandlers(features => features.AddTargetResolver<SiteFeatureTargetResolver>())
                    // Files of DocumentMetadata: records in the SQL resource below, content under the content root.
                    .AddFileStorageProvider<DocumentMetadata, ContentFolderFileStorageProvider>(new Guid("e2a7c5d1-8b3f-4a69-9c12-3f4d5e6a7b8c"))
                    // Versions kept in the database of ConnectionStrings:{this id} in appsettings.json.
                    .AddVersionedDataStorageCapabilities<Announcement, AnnouncementPermissionHandler>(new Guid("5e0b7a4d-1c93-4f26-b8d1-2a6f9e3c7b50"))
                    // Browsers are sent to the sign-in page; other clients get 401.
                    .ConfigureCalraraAuthentication(authentication => authentication
                        .ConfigureAuthenticationRedirect((context, request) => request.UserAgent.IsNotNull() && request.UserAgent.Contains("Mozilla"))
                        // Images of a context whose options allow anonymous readers are served without sign-in.
                        .ConfigureAllowAnonymous(MediaPickerSecurityConfiguration.AllowAnonymousConfiguration))
                    .AddMediaPickerStorageProvider<PrivateImages, FolderImageStorageProvider>()
                    .AddMediaPickerStorageProvider<PublicImages, FolderImageStorageProvider>(mediaPicker => mediaPicker.AllowAnonymousReader = true));
            });
        }
    }
}
