/*
 * Versions items of one data type in SQLite. Each row is one version: Id names the item, VersionId
 * the version and Data holds the JSON. A row with CheckedOutBy set is a working copy that only its
 * holder can update, check in or discard. Checking in clears CheckedOutBy on that same row, and
 * publishing flags a checked-in row. Reads start from Rows, which is filtered to this type.
 * GetRowsAsync puts the highest VersionId first, and the code takes that first row as latest. Edit
 * actions pass CanEditAsync, and publish and delete pass CanPublishAsync, before rows are changed.
 */
using Calrara.Fx.Contexts;
using Calrara.Fx.Models.VersionedData;
using Calrara.Fx.NetCore.Data;
using Calrara.Fx.NetCore.VersionedData.HttpContract.VersionedDataService;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Calrara.Fx.NetCore.VersionedData
{
    /// <summary>
    /// Keeps the versions of each item of one data type in SQLite: one row per checked-in version, plus
    /// at most one checked-out row per item (CheckedOutBy set) until it is checked in or discarded.
    /// </summary>
    internal class VersionedDataStorageService<TVersionedDataType> : IVersionedDataService<TVersionedDataType>
        where TVersionedDataType : DataToVersion, new()
    {
        /// <summary>
        /// Built once for each closed generic type, and read for its DataTypeId and
        /// CalraraServiceId.
        /// </summary>
        private static readonly TVersionedDataType TypeInfo = new TVersionedDataType();
        private VersionedDataDbContext<TVersionedDataType> Context { get; }
        private IVersionedDataTypePermissionHandler<TVersionedDataType> Permissions { get; }
        private ICalraraContext CalraraContext { get; }
        private string Me => CalraraContext.Identity;
        private Guid DataTypeId => TypeInfo.DataTypeId;

        public VersionedDataStorageService(VersionedDataDbContext<TVersionedDataType> context, IVersionedDataTypePermissionHandler<TVersionedDataType> permissions, ICalraraContext calraraContext)
        {
            Context = context;
            Permissions = permissions;
            CalraraContext = calraraContext;
            SqlResourceDatabase.EnsureTables(context);
        }

        /// <summary>
        /// Every query in this class starts from this filter, so rows of other data types sharing
        /// the table are not read.
        /// </summary>
        private IQueryable<VersionedDataRow> Rows => Context.VersionedData.Where(r => r.DataTypeId == DataTypeId);

        public async ValueTask<ICheckedoutVersionedData<TVersionedDataType>> CreateAsync(TVersionedDataType data)
        {
            // A new item gets a fresh Id and starts checked out to the caller. Permission is
            // checked on that new Id before any data is written.
            var row = new VersionedDataRow { Id = Guid.NewGuid(), DataTypeId = DataTypeId, CalraraServiceId = TypeInfo.CalraraServiceId, CheckedOutBy = Me };
            await DemandAsync(Permissions.CanEditAsync(row.Id), "edit");
            Write(row, data);
            return await SaveAsync(row);
        }

        public async ValueTask<ICheckedoutVersionedData<TVersionedDataType>> UpdateAsync(ICheckedoutVersionedData<TVersionedDataType> versionToUpdate)
        {
            // GetMyCheckoutAsync checks permission and that the caller holds the checkout. The
            // same row is rewritten, so an update makes no new version.
            var row = await GetMyCheckoutAsync(versionToUpdate.Id);
            Write(row, versionToUpdate.Data);
            return await SaveAsync(row);
        }

        public async ValueTask<IVersionedData<TVersionedDataType>> CheckInAsync(ICheckedoutVersionedData<TVersionedDataType> versionToCheckIn)
        {
            var row = await GetMyCheckoutAsync(versionToCheckIn.Id);
            // With null Data the checkout's saved data is kept. Clearing CheckedOutBy turns this
            // same row into a checked-in version.
            if (versionToCheckIn.Data.IsNotNull())
                Write(row, versionToCheckIn.Data);
            row.CheckedOutBy = null;
            return await SaveAsync(row);
        }

        /// <summary>
        /// Returns the latest checked-in version that is left, null when there is none.
        /// </summary>
        public async ValueTask<IVersionedData<TVersionedDataType>> DiscardAsync(ICheckedoutVersionedData<TVersionedDataType> versionToDiscard)
        {
            // After the working copy is removed, the first row left, with the highest VersionId,
            // is returned. It is null if the item had no checked-in version.
            Context.Remove(await GetMyCheckoutAsync(versionToDiscard.Id));
            await Context.SaveChangesAsync();
            return ToModel((await GetRowsAsync(versionToDiscard.Id)).FirstOrDefault());
        }

        public async ValueTask<IVersionedData<TVersionedDataType>> PublishAsync(IVersionedData<TVersionedDataType> versionToPublish)
        {
            // Only checked-in rows can be published. Permission is checked after the lookup
            // because it needs the row's item Id.
            var row = await Rows.FirstOrDefaultAsync(r => r.VersionId == versionToPublish.VersionId && r.CheckedOutBy == null)
                ?? throw new InvalidOperationException($"There is no checked-in version {versionToPublish.VersionId}");
            await DemandAsync(Permissions.CanPublishAsync(row.Id), "publish");
            row.Published = true;
            return await SaveAsync(row);
        }

        /// <summary>
        /// Returns the caller's checkout; another identity's only with takeOver; otherwise a new
        /// checkout of the latest version.
        /// </summary>
        public async ValueTask<ICheckedoutVersionedData<TVersionedDataType>> CheckOutAsync(IVersionedDataIdentifier dataIdentifier, bool takeOver)
        {
            await DemandAsync(Permissions.CanEditAsync(dataIdentifier.Id), "edit");
            var rows = await GetRowsAsync(dataIdentifier.Id);
            var row = rows.FirstOrDefault(r => r.CheckedOutBy.IsNotNull());
            if (row.IsNotNull() && !row.CheckedOutBy.Is(Me) && !takeOver)
                throw new InvalidOperationException($"{dataIdentifier.Id} is checked out by {row.CheckedOutBy}");
            if (row.IsNull())
            {
                var latest = rows.FirstOrDefault() ?? throw new InvalidOperationException($"There is no {typeof(TVersionedDataType).Name} {dataIdentifier.Id}");
                // No checkout exists here, so latest is the newest checked-in row. The copy takes
                // its Data and modification fields but not VersionId or Published, so it is saved
                // as a separate, unpublished row.
                row = new VersionedDataRow { Id = latest.Id, DataTypeId = DataTypeId, CalraraServiceId = latest.CalraraServiceId, Data = latest.Data, ModifiedBy = latest.ModifiedBy, ModifiedAt = latest.ModifiedAt };
            }
            row.CheckedOutBy = Me;
            return await SaveAsync(row);
        }

        public async ValueTask<IList<IVersionedData<TVersionedDataType>>> GetDataAsync(IVersionedDataIdentifier dataIdentifier)
        {
            return (await GetRowsAsync(dataIdentifier.Id)).Select(ToModel).ToList<IVersionedData<TVersionedDataType>>();
        }

        public async ValueTask<IVersionedData<TVersionedDataType>> GetDataAsync(VersionReference versionReference)
        {
            // Rows already limits the data type. Matching the reference's DataTypeId and service
            // as well makes a reference to another type or service count as not found.
            return ToModel(await Rows.FirstOrDefaultAsync(r => r.VersionId == versionReference.VersionId && r.DataTypeId == versionReference.DataTypeId && r.CalraraServiceId == versionReference.CalraraServiceId)
                ?? throw new InvalidOperationException($"There is no version {versionReference.VersionId} of data type {versionReference.DataTypeId}"));
        }

        public async ValueTask<IList<IVersionInformation>> GetAsync(IVersionedDataIdentifier dataIdentifier)
        {
            // Copy<VersionInformation> leaves out Data, so only version information is returned.
            return (await GetRowsAsync(dataIdentifier.Id)).Select(Copy<VersionInformation>).ToList<IVersionInformation>();
        }

        public async ValueTask<IDictionary<string, IVersionReference>> GetLatestPublishedAsync(IVersionedDataIdentifier[] dataIdentifiers)
        {
            var ids = dataIdentifiers.Select(d => d.Id).ToList();
            var rows = await Rows.Where(r => r.Published && ids.Contains(r.Id)).ToListAsync();
            // Ids with no published row are absent from the result. Keys are the Guid's ToString
            // form. MaxBy keeps the highest VersionId per item. An empty array gives an empty
            // dictionary.
            return rows.GroupBy(r => r.Id).ToDictionary(g => g.Key.ToString(), g => ToReference(g.MaxBy(r => r.VersionId)));
        }

        public async ValueTask<LatestReferenceResponse> GetLatestAsync(IVersionedDataIdentifier dataIdentifier)
        {
            // Every Data JSON is deserialized here, even though only references are returned.
            var latest = await GetLatestDataAsync(dataIdentifier);
            return new LatestReferenceResponse
            {
                LatestCheckedoutByMe = ToReference(latest.LatestCheckedoutByMe),
                LatestCheckedout = ToReference(latest.LatestCheckedout),
                LatestDraft = ToReference(latest.LatestDraft),
                LatestPublished = ToReference(latest.LatestPublished)
            };
        }

        /// <summary>
        /// The draft is the latest checked-in version while it is not published.
        /// </summary>
        public async ValueTask<LatestDataResponse<TVersionedDataType>> GetLatestDataAsync(IVersionedDataIdentifier dataIdentifier)
        {
            var rows = await GetRowsAsync(dataIdentifier.Id);
            var checkout = rows.FirstOrDefault(r => r.CheckedOutBy.IsNotNull());
            // With version 3 checked in and unpublished and version 2 published, the draft is 3
            // and the published version is 2. Once 3 is published, the draft is null.
            var checkedIn = rows.FirstOrDefault(r => r.CheckedOutBy.IsNull());
            return new LatestDataResponse<TVersionedDataType>
            {
                LatestCheckedoutByMe = ToModel(checkout?.CheckedOutBy.Is(Me) == true ? checkout : null),
                LatestCheckedout = ToModel(checkout),
                LatestDraft = ToModel(checkedIn?.Published == false ? checkedIn : null),
                LatestPublished = ToModel(rows.FirstOrDefault(r => r.Published))
            };
        }

        public async ValueTask<IList<IVersionInformation>> DeleteAsync(IVersionedDataIdentifier dataIdentifier)
        {
            // Deleting needs publish permission and removes checkouts too. An unknown id removes
            // nothing and returns an empty list.
            await DemandAsync(Permissions.CanPublishAsync(dataIdentifier.Id), "delete");
            var rows = await GetRowsAsync(dataIdentifier.Id);
            Context.RemoveRange(rows);
            await Context.SaveChangesAsync();
            return rows.Select(Copy<VersionInformation>).ToList<IVersionInformation>();
        }

        /// <summary>
        /// The item's rows, latest first.
        /// </summary>
        private async ValueTask<List<VersionedDataRow>> GetRowsAsync(Guid id)
        {
            return await Rows.Where(r => r.Id == id).OrderByDescending(r => r.VersionId).ToListAsync();
        }

        private async ValueTask<VersionedDataRow> GetMyCheckoutAsync(Guid id)
        {
            await DemandAsync(Permissions.CanEditAsync(id), "edit");
            // Matches a checkout by any identity. If there is none, the item counts as not checked
            // out.
            var row = await Rows.FirstOrDefaultAsync(r => r.Id == id && r.CheckedOutBy != null)
                ?? throw new InvalidOperationException($"{id} is not checked out");
            // A checkout held by another identity is refused here. Only CheckOutAsync with
            // takeOver reassigns it.
            if (!row.CheckedOutBy.Is(Me))
                throw new InvalidOperationException($"{id} is checked out by {row.CheckedOutBy}");
            return row;
        }

        private void Write(VersionedDataRow row, TVersionedDataType data)
        {
            // Every write stamps the caller and the UTC time, which is why UpdateAsync and
            // CheckInAsync change ModifiedBy.
            row.Data = JsonConvert.SerializeObject(data);
            row.ModifiedBy = Me;
            row.ModifiedAt = DateTimeOffset.UtcNow;
        }

        private async ValueTask<VersionedData<TVersionedDataType>> SaveAsync(VersionedDataRow row)
        {
            // The same call saves rows built in CreateAsync and CheckOutAsync and rows loaded by a
            // query. EF Core's Update decides from the key state whether to insert or update.
            Context.Update(row);
            await Context.SaveChangesAsync();
            return ToModel(row);
        }

        private static async ValueTask DemandAsync(ValueTask<bool> allowed, string action)
        {
            // The permission task is awaited here. A refusal throws UnauthorizedAccessException
            // naming the action and the type.
            if (!await allowed)
                throw new UnauthorizedAccessException($"Not allowed to {action} this {typeof(TVersionedDataType).Name}");
        }

        private static TInformation Copy<TInformation>(VersionedDataRow row) where TInformation : VersionInformation, new()
        {
            // Copies every information field except Data. It serves both the plain information
            // lists and the base of ToModel.
            return new TInformation { Id = row.Id, VersionId = row.VersionId, CalraraServiceId = row.CalraraServiceId, DataTypeId = row.DataTypeId, CheckedOutBy = row.CheckedOutBy, Published = row.Published, ModifiedBy = row.ModifiedBy, ModifiedAt = row.ModifiedAt };
        }

        private static VersionedData<TVersionedDataType> ToModel(VersionedDataRow row)
        {
            // Null maps to null, so FirstOrDefault results can be passed straight in.
            if (row.IsNull())
                return null;
            var model = Copy<VersionedData<TVersionedDataType>>(row);
            model.Data = JsonConvert.DeserializeObject<TVersionedDataType>(row.Data);
            return model;
        }

        private static IVersionReference ToReference(IVersionReference version)
        {
            // Builds a new reference from only the version, service and type ids, dropping any
            // data the argument carried.
            return version.IsNull() ? null : new VersionReference(version.VersionId, version.CalraraServiceId, version.DataTypeId);
        }
    }
}
