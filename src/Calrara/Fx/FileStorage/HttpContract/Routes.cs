using Calrara.Fx.NetCore.WebApp.Controllers.FileStorage;
using Microsoft.AspNetCore.Mvc;
using System.Reflection;

namespace Calrara.Fx.FileStorage.HttpContract
{
    /// <summary>
    /// Routes of the file storage HTTP contract.
    /// </summary>
    public static class Routes
    {
        /// <summary>
        /// Base route of the file storage controller for a metadata type: the controller's route,
        /// then the type's name in lower case.
        /// </summary>
        public static string CreateBaseRouteForType<TFileMetadataType>()
        {
            return typeof(FileStorageController<>).GetCustomAttribute<RouteAttribute>().Template + "/" + typeof(TFileMetadataType).Name.ToLowerInvariant();
        }
    }
}
