using System.Collections.Generic;
using System.Threading.Tasks;
using Calrara.Fx.Models.VersionedData;
using Calrara.Fx.NetCore.VersionedData.HttpContract.VersionedDataService;

namespace Calrara.Fx.NetCore.VersionedData
{
    /// <summary>
    /// Creates, versions and publishes data of one type.
    /// </summary>
    public interface IVersionedDataService<TVersionedDataType>
    {
        /// <summary>
        /// Creates new data, checked out to the current user.
        /// </summary>
        ValueTask<ICheckedoutVersionedData<TVersionedDataType>> CreateAsync(TVersionedDataType data);

        /// <summary>
        /// Updates a checked-out version.
        /// </summary>
        ValueTask<ICheckedoutVersionedData<TVersionedDataType>> UpdateAsync(ICheckedoutVersionedData<TVersionedDataType> versionToUpdate);

        /// <summary>
        /// Checks a version in.
        /// </summary>
        ValueTask<IVersionedData<TVersionedDataType>> CheckInAsync(ICheckedoutVersionedData<TVersionedDataType> versionToCheckIn);

        /// <summary>
        /// Discards a checked-out version.
        /// </summary>
        ValueTask<IVersionedData<TVersionedDataType>> DiscardAsync(ICheckedoutVersionedData<TVersionedDataType> versionToDiscard);

        /// <summary>
        /// Publishes a version.
        /// </summary>
        ValueTask<IVersionedData<TVersionedDataType>> PublishAsync(IVersionedData<TVersionedDataType> versionToPublish);

        /// <summary>
        /// Checks data out, optionally taking over another user's checkout.
        /// </summary>
        ValueTask<ICheckedoutVersionedData<TVersionedDataType>> CheckOutAsync(IVersionedDataIdentifier dataIdentifier, bool takeOver);

        /// <summary>
        /// Gets all versions of data.
        /// </summary>
        ValueTask<IList<IVersionedData<TVersionedDataType>>> GetDataAsync(IVersionedDataIdentifier dataIdentifier);

        /// <summary>
        /// Gets one version.
        /// </summary>
        ValueTask<IVersionedData<TVersionedDataType>> GetDataAsync(VersionReference versionReference);

        /// <summary>
        /// Gets the version information of data.
        /// </summary>
        ValueTask<IList<IVersionInformation>> GetAsync(IVersionedDataIdentifier dataIdentifier);

        /// <summary>
        /// Gets the latest published version of each identifier.
        /// </summary>
        ValueTask<IDictionary<string, IVersionReference>> GetLatestPublishedAsync(IVersionedDataIdentifier[] dataIdentifiers);

        /// <summary>
        /// Gets references to the latest versions of data.
        /// </summary>
        ValueTask<LatestReferenceResponse> GetLatestAsync(IVersionedDataIdentifier dataIdentifier);

        /// <summary>
        /// Gets the latest versions of data.
        /// </summary>
        ValueTask<LatestDataResponse<TVersionedDataType>> GetLatestDataAsync(IVersionedDataIdentifier dataIdentifier);

        /// <summary>
        /// Deletes data and returns its version information.
        /// </summary>
        ValueTask<IList<IVersionInformation>> DeleteAsync(IVersionedDataIdentifier dataIdentifier);
    }
}
