namespace Calrara.Fx.NetCore.Services
{
    /// <summary>
    /// Maps file extensions to MIME types.
    /// </summary>
    public interface IMimeTypeUtilService
    {
        /// <summary>
        /// Gets the MIME type of a file extension (with or without dot).
        /// </summary>
        string GetMimeTypeFromFileExtension(string fileExtension);
    }
}
