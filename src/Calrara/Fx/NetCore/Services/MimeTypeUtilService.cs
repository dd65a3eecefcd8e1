using Microsoft.AspNetCore.StaticFiles;

namespace Calrara.Fx.NetCore.Services
{
    /// <summary>
    /// Content types from ASP.NET Core's extension table; an extension may come with or without its dot.
    /// </summary>
    internal class MimeTypeUtilService : IMimeTypeUtilService
    {
        private readonly FileExtensionContentTypeProvider _provider = new FileExtensionContentTypeProvider();

        public string GetMimeTypeFromFileExtension(string fileExtension)
        {
            var fileName = "file." + (fileExtension ?? string.Empty).TrimStart('.');
            return _provider.TryGetContentType(fileName, out var contentType) ? contentType : "application/octet-stream";
        }
    }
}
