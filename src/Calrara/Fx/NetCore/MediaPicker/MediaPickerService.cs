/*
 * Keeps media picker image records in SQLite through MediaPickerDbContext and serves ratios and
 * scalings from the live settings. Each record holds its image information and metadata as JSON
 * text, which is serialized on write and deserialized on read. Reads use no-tracking queries.
 * Updates load a tracked record and save it back. AddNewImageAsync does no database work itself:
 * it forwards the whole call to the file storage service, which is resolved from the service
 * provider when the call is made.
 */
using Calrara.Fx.MediaPicker;
using Calrara.Fx.MediaPicker.Internal;
using Calrara.Fx.MediaPicker.StorageProvider;
using Calrara.Fx.Models.AppSettings;
using Calrara.Fx.Models.MediaPicker;
using Calrara.Fx.NetCore.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Calrara.Fx.NetCore.MediaPicker
{
    /// <summary>
    /// The media picker's image records (kept in SQLite) and its ratios and scalings (from
    /// settings); new images go through the registered file storage service.
    /// </summary>
    internal class MediaPickerService : IMediaPickerService, IInternalMediaPickerService
    {
        private MediaPickerDbContext Db { get; }
        private IOptionsMonitor<MediaPickerSettings> Settings { get; }
        private IServiceProvider ServiceProvider { get; }

        public MediaPickerService(MediaPickerDbContext db, IOptionsMonitor<MediaPickerSettings> settings, IServiceProvider serviceProvider)
        {
            // Runs in the constructor, so it has run before any method of this instance uses Db.
            SqlResourceDatabase.EnsureTables(db);
            Db = db;
            Settings = settings;
            ServiceProvider = serviceProvider;
        }

        public async ValueTask<MediaPickerPersistedImage> GetPersistedImageAsync(int calraraImageId)
        {
            // No-tracking, because the record is only read here and nothing on it is saved back. A
            // missing id gives null, not an exception.
            var record = await Db.Images.AsNoTracking().FirstOrDefaultAsync(i => i.Id == calraraImageId);
            if (record == null)
                return null;

            // Lists stored as null are read back empty, as the storage service adds to them.
            var information = JsonConvert.DeserializeObject<MediaPickerPersistedImageInformation>(record.Information);
            information.Transformations ??= new List<MediaPickerTransformation>();
            information.Renditions ??= new List<PersistedMediaPickerRendition>();
            information.Scalings ??= new List<PersistedMediaPickerScaling>();
            // The untyped DeserializeObject returns a JSON.NET value, such as a JObject for an
            // object, and not the type that was stored.
            return new MediaPickerPersistedImage { ProviderImageInformation = information, Metadata = JsonConvert.DeserializeObject(record.Metadata) };
        }

        public ValueTask<IList<MediaPickerImageRatio>> GetAllImageRatiosAsync()
        {
            // CurrentValue is read on each call, so a settings change shows on the next call.
            // ToList hands back a new list, so a caller adding to it does not change the settings.
            return ValueTask.FromResult<IList<MediaPickerImageRatio>>(Settings.CurrentValue.ImageRatios.ToList<MediaPickerImageRatio>());
        }

        public ValueTask<IList<MediaPickerImageScaling>> GetAllImageScalingsAsync()
        {
            return ValueTask.FromResult<IList<MediaPickerImageScaling>>(Settings.CurrentValue.ImageScalings.ToList());
        }

        public ValueTask<MediaPickerImage> AddNewImageAsync<TProviderContext>(MediaPickerBase64Image originalImage, TProviderContext providerContext, MediaPickerTransformedBase64Image transformedImage, List<MediaPickerRenditionData> renditionData)
            where TProviderContext : MediaPickerStorageProviderContext, new()
        {
            // If no IMediaPickerFileStorageService is registered, GetRequiredService throws
            // InvalidOperationException.
            return ServiceProvider.GetRequiredService<IMediaPickerFileStorageService>().AddNewImageAsync(originalImage, providerContext, transformedImage, renditionData);
        }

        public async ValueTask<MediaPickerImage> GetImageAsync(int calraraImageId)
        {
            var record = await Db.Images.AsNoTracking().FirstOrDefaultAsync(i => i.Id == calraraImageId);
            // The lists are not defaulted here as they are in GetPersistedImageAsync, because
            // ToImage reads only the file name, alternate text and caption.
            return record == null ? null : ToImage(record.Id, record.CalraraServiceId, JsonConvert.DeserializeObject<MediaPickerPersistedImageInformation>(record.Information));
        }

        public async ValueTask<MediaPickerImage> AddPersistedImageInformationAsync(Guid calraraServiceId, MediaPickerPersistedImageInformation persistedImageInformation, object metadata)
        {
            var record = new MediaPickerImageRecord
            {
                CalraraServiceId = calraraServiceId,
                Information = JsonConvert.SerializeObject(persistedImageInformation),
                Metadata = JsonConvert.SerializeObject(metadata)
            };
            // The record has no Id yet. EF Core writes the database-generated key back into
            // record.Id during SaveChangesAsync, so ToImage below gets the new id.
            Db.Images.Add(record);
            await Db.SaveChangesAsync();
            return ToImage(record.Id, calraraServiceId, persistedImageInformation);
        }

        public async ValueTask UpdatePersistedImageInformationAsync(int calraraImageId, MediaPickerPersistedImageInformation persistedImageInformation)
        {
            // FindAsync returns a tracked entity, so changing Information and saving issues an
            // update. Metadata is left as it was. A missing id throws a plain Exception.
            var record = await Db.Images.FindAsync(calraraImageId) ?? throw new Exception("Media picker image was not found");
            record.Information = JsonConvert.SerializeObject(persistedImageInformation);
            await Db.SaveChangesAsync();
        }

        public async ValueTask RemovePersistedImageAsync(int calraraImageId)
        {
            // ExecuteDeleteAsync sends a DELETE straight to the database, with no loading,
            // tracking or SaveChanges. An unknown id deletes nothing and does not throw.
            await Db.Images.Where(i => i.Id == calraraImageId).ExecuteDeleteAsync();
        }

        private static MediaPickerImage ToImage(int id, Guid calraraServiceId, MediaPickerPersistedImageInformation information)
        {
            return new MediaPickerImage(id, calraraServiceId, information.ImageFileName, information.ImageAlternateText, information.ImageCaption);
        }
    }
}
