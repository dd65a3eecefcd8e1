using Calrara.Fx.Models.VersionedData;

namespace Calrara.Fx.NetCore.VersionedData.HttpContract.VersionedDataService
{
    /// <summary>
    /// The latest versions of data.
    /// </summary>
    public class LatestDataResponse<TVersionedDataType>
    {
        /// <summary>
        /// Latest version checked out by the current user.
        /// </summary>
        public IVersionedData<TVersionedDataType> LatestCheckedoutByMe { get; set; }

        /// <summary>
        /// Latest checked-out version.
        /// </summary>
        public IVersionedData<TVersionedDataType> LatestCheckedout { get; set; }

        /// <summary>
        /// Latest draft.
        /// </summary>
        public IVersionedData<TVersionedDataType> LatestDraft { get; set; }

        /// <summary>
        /// Latest published version.
        /// </summary>
        public IVersionedData<TVersionedDataType> LatestPublished { get; set; }
    }
}
