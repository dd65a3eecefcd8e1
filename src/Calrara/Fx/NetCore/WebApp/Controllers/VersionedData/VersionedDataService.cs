using Microsoft.AspNetCore.Mvc;
using System.Reflection;

namespace Calrara.Fx.NetCore.WebApp.Controllers.VersionedData
{
    /// <summary>
    /// The HTTP contract of the versioned data service.
    /// </summary>
    public static class VersionedDataService
    {
        public static class Routes
        {
            /// <summary>
            /// The base route of the versioned data controller for one data type: the controller's
            /// route, then the type's name in lower case.
            /// </summary>
            public static string CreateBaseRouteForType<TVersionedDataType>()
            {
                return typeof(VersionedDataController<>).GetCustomAttribute<RouteAttribute>().Template + "/" + typeof(TVersionedDataType).Name.ToLowerInvariant();
            }
        }
    }
}
