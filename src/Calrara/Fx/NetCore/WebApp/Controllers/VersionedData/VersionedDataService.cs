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
            /// The base route of the versioned data controller for one data type.
            /// </summary>
            public static string CreateBaseRouteForType<TVersionedDataType>()
            {
                return "api/omniaversioneddata/" + typeof(TVersionedDataType).Name.ToLowerInvariant();
            }
        }
    }
}
