/*
 * Returns a file as a stream and caches files of at most 3 MiB in memory. Each cached entry is
 * tied to a change token from a PhysicalFileProvider for the file's directory, and one provider is
 * kept per directory.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.IO;

namespace Calrara.Fx.NetCore.WebApp.Services
{
    internal class CalraraFileResourcesService : ICalraraFileResourcesService
    {
        private IMemoryCache MemCache { get; }
        private ILogger<CalraraFileResourcesService> Logger { get; }
        private ConcurrentDictionary<string, PhysicalFileProvider> DirectoryToFileProvider { get; }

        public CalraraFileResourcesService(IMemoryCache memCache, ILogger<CalraraFileResourcesService> logger)
        {
            DirectoryToFileProvider = new ConcurrentDictionary<string, PhysicalFileProvider>();
            MemCache = memCache;
            Logger = logger;
        }

        /// <summary>
        /// The result is null when the file does not exist. A cache hit wraps the stored array in a
        /// new MemoryStream, so each caller gets its own position over the same bytes.
        /// </summary>
        public Stream GetResource(string folderPath, string fileName)
        {
            Stream resultStream = null;

            string fileFullPath = Path.Combine(folderPath, fileName);

            byte[] bytes = null;
            if (MemCache.TryGetValue(CacheKey(fileFullPath), out bytes))
            {
                resultStream = new MemoryStream(bytes);
            }
            else
            {
                if (File.Exists(fileFullPath))
                {
                    FileInfo fileInfo = new FileInfo(fileFullPath);

                    // 3145728 bytes is 3 × 1024 × 1024. Larger files are opened directly and never
                    // cached.
                    if (fileInfo.Length <= 3145728) //3MB
                    {
                        bytes = File.ReadAllBytes(fileFullPath);

                        PhysicalFileProvider directoryProvider = GetDirectoryProvider(fileInfo);
                        // The Watch token expires the entry when the file changes, so the next
                        // call reads it from disk again.
                        MemCache.Set(CacheKey(fileFullPath), bytes, directoryProvider.Watch(fileInfo.Name));
                        resultStream = new MemoryStream(bytes);
                    }
                    else
                    {
                        resultStream = File.OpenRead(fileFullPath);
                    }
                }
            }

            return resultStream;
        }

        /// <summary>
        /// If two threads create a provider for the same directory at once, the one whose TryAdd
        /// fails disposes its own provider and uses the stored one.
        /// </summary>
        private PhysicalFileProvider GetDirectoryProvider(FileInfo fileInfo)
        {
            PhysicalFileProvider physicalResourceProvider = null;
            if (DirectoryToFileProvider.TryGetValue(fileInfo.DirectoryName, out physicalResourceProvider).IsFalse())
            {
                var newPhysicalResourceProvider = new PhysicalFileProvider(fileInfo.DirectoryName);
                if (DirectoryToFileProvider.TryAdd(fileInfo.DirectoryName, newPhysicalResourceProvider))
                {
                    physicalResourceProvider = newPhysicalResourceProvider;
                }
                else
                {
                    newPhysicalResourceProvider.Dispose();
                    DirectoryToFileProvider.TryGetValue(fileInfo.DirectoryName, out physicalResourceProvider);
                }
            }
            return physicalResourceProvider;
        }

        private string CacheKey(string fullpath)
        {
            return GetType().FullName + "-" + fullpath;
        }
    }
}
