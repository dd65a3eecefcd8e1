using Calrara.Fx.Models.VersionedData;

namespace Calrara.Fx.NetCore.VersionedData.HttpContract.VersionedDataService
{
    /// <summary>
    /// References to the latest versions of data.
    /// </summary>
    public class LatestReferenceResponse
    {
        /// <summary>
        /// Latest version checked out by the current user.
        /// </summary>
        public IVersionReference LatestCheckedoutByMe { get; set; }

        /// <summary>
        /// Latest checked-out version.
        /// </summary>
        public IVersionReference LatestCheckedout { get; set; }

        /// <summary>
        /// Latest draft.
        /// </summary>
        public IVersionReference LatestDraft { get; set; }

        /// <summary>
        /// Latest published version.
        /// </summary>
        public IVersionReference LatestPublished { get; set; }
    }
}
