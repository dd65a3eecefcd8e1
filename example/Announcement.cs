using Calrara.Fx.Models.VersionedData;

namespace Calrara.Fx.Example
{
    /// <summary>
    /// The example's versioned data type: an announcement, drafted and published.
    /// </summary>
    public class Announcement : DataToVersion
    {
        public Announcement()
        {
            DataTypeId = new Guid("3c8e1f62-7d4a-4b9e-9a15-6e2b0c4d8f71");
            CalraraServiceId = Program.ServiceId;
        }

        public string Title { get; set; }

        public string Text { get; set; }
    }
}
