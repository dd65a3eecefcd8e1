namespace Calrara.Fx.FileStorage.HttpContract
{
    /// <summary>
    /// Routes of the file storage HTTP contract.
    /// </summary>
    public static class Routes
    {
        /// <summary>
        /// Base route of the file storage controller for a metadata type, e.g.
        /// "api/omniafilestorage/mymetadata".
        /// </summary>
        public static string CreateBaseRouteForType<TFileMetadataType>()
        {
            return "api/omniafilestorage/" + typeof(TFileMetadataType).Name.ToLowerInvariant();
        }
    }
}
