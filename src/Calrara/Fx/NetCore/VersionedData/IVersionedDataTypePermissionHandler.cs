using System;
using System.Threading.Tasks;

namespace Calrara.Fx.NetCore.VersionedData
{
    /// <summary>
    /// Decides permissions on versioned data of one type, for the signed-in identity.
    /// </summary>
    public interface IVersionedDataTypePermissionHandler<TVersionedDataType>
    {
        /// <summary>
        /// Whether the item may be created, checked out, updated, checked in or discarded.
        /// </summary>
        ValueTask<bool> CanEditAsync(Guid id);

        /// <summary>
        /// Whether the item's versions may be published or deleted.
        /// </summary>
        ValueTask<bool> CanPublishAsync(Guid id);
    }
}
