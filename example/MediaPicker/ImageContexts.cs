using Calrara.Fx.Models.MediaPicker;

namespace Calrara.Fx.Example.MediaPicker
{
    /// <summary>
    /// A context of this service's images, known by its id.
    /// </summary>
    public abstract class ExampleImages : MediaPickerStorageProviderContext
    {
        protected ExampleImages(Guid storageProviderContextId)
        {
            CalraraServiceId = Program.ServiceId;
            StorageProviderContextId = storageProviderContextId;
        }

        public override Guid CalraraServiceId { get; protected set; }

        public override Guid StorageProviderContextId { get; protected set; }
    }

    /// <summary>
    /// Images that only signed-in users read.
    /// </summary>
    public class PrivateImages : ExampleImages
    {
        public PrivateImages() : base(new Guid("3c1f8e2a-6b4d-4a7e-9f10-2d3e4f5a6b7c"))
        {
        }
    }

    /// <summary>
    /// Images that anyone reads (the example registers this context with AllowAnonymousReader).
    /// </summary>
    public class PublicImages : ExampleImages
    {
        public PublicImages() : base(new Guid("7e2d4c6b-8a9f-4b1c-a3d5-e6f708192a3b"))
        {
        }
    }
}
