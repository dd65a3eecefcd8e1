/*
 * Serves script and style bundles from the web root's calrara/dist/bundles folder. At startup it
 * maps each file whose name yields a Guid to a lowercase key of the form "<guid>.<ext>". Files in
 * the brotli subfolder go into a separate map, and their hashes come from brotli.json.
 * GetBundleResource then looks up that key and chooses the Brotli bytes, a cached minified string
 * or a direct read. In Development and UnitTest a file watcher remaps each changed path and evicts
 * its cache entry, so the next request reads the file again.
 */
using Newtonsoft.Json;
using Calrara.Fx.Caching;
using Calrara.Fx.Models.Hosting;
using Calrara.Fx.NetCore.Hosting;
using Calrara.Fx.NetCore.WebApp.Extensions;
using Calrara.Fx.Utilities;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Calrara.Fx.NetCore.WebApp.Services
{
    internal class CalraraBundledResourcesService : ICalraraBundledResourcesService
    {
        private IWebHostEnvironment HostingEnvironment { get; }
        private ILogger<CalraraBundledResourcesService> Logger { get; }
        /// <summary>
        /// Maps bundle key to the full path of a plain file. ScanAllBundlesFromDisk replaces this
        /// map on every scan, and BuildMapping adds to it.
        /// </summary>
        private Dictionary<string, string> BundleFileMapping { get; set; }
        private Dictionary<string, string> BrotliFileMapping { get; set; }
        /// <summary>
        /// Maps bundle key to a hash string read from brotli.json. ReadBrotliFileBundleFromDisk
        /// throws for a key that is not here.
        /// </summary>
        private Dictionary<string, string> BrotliHashMappings { get; set; }
        private ICalraraCacheWithKeyHelper<ICalraraMemoryCache> CacheHelper { get; }
        private ICalraraHostingEnvironment CalraraEnvironment { get; }
        // Held here, so the watcher lives as long as the service.
        private FileSystemWatcher BundleWatcher { get; set; }

        public CalraraBundledResourcesService(ICalraraMemoryCache calraraMemoryCache, IWebHostEnvironment hostingEnvironment, ICalraraHostingEnvironment calraraEnvironment, ILogger<CalraraBundledResourcesService> logger)
        {
            CalraraEnvironment = calraraEnvironment;
            // The key helper supplies the cache instance used by GetOrSetAsync and Remove below.
            CacheHelper = calraraMemoryCache.AddKeyHelper(this);

            HostingEnvironment = hostingEnvironment;
            Logger = logger;

            // Only these two environments watch the disk, so elsewhere the mappings are fixed
            // after the constructor's scan.
            if (CalraraEnvironment.Environment == CalraraHostingEnvironments.Development || CalraraEnvironment.Environment == CalraraHostingEnvironments.UnitTest)
            {

                FileSystemWatcher watcherResoures = BundleWatcher = new FileSystemWatcher
                {
                    NotifyFilter = NotifyFilters.CreationTime | NotifyFilters.DirectoryName
                    | NotifyFilters.LastWrite,
                    Path = SharedConstants.Paths.CalraraWebAppService.OutPut.BundleDistributionPath
                };

                // Changed, Deleted and Renamed events all send the path to BuildMapping with cache
                // clearing; Created is not subscribed.
                watcherResoures.Changed += OnDiskResourcesChanged;
                watcherResoures.Deleted += OnDiskResourcesChanged;
                watcherResoures.Renamed += OnDiskResourcesChanged;
                watcherResoures.EnableRaisingEvents = true;
            }

            // Runs after the watcher is set up, so the maps are filled before the first request.
            ScanAllBundlesFromDisk();

        }

        public async ValueTask<ICalraraBundleResourceData> GetBundleResource(Guid resourceId, string filetype, bool supportsBrotli, bool minifyContent)
        {
            return await GetBundleContent(resourceId, filetype, supportsBrotli, minifyContent);
        }

        /// <summary>
        /// Rebuilds all three maps from scratch. If the bundles folder is missing, the maps stay
        /// empty and every request logs a missing bundle.
        /// </summary>
        private void ScanAllBundlesFromDisk()
        {
            BundleFileMapping = new Dictionary<string, string>();
            BrotliFileMapping = new Dictionary<string, string>();
            BrotliHashMappings = new Dictionary<string, string>();

            string parentFolder = HostingEnvironment.WebRootPath + "/calrara/dist/bundles";

            string brotliFolder = Path.Combine(parentFolder, "brotli");
            string brotliManifitsFilePath = Path.Combine(brotliFolder, "brotli.json");

            if (!Directory.Exists(parentFolder))
            {
                return;
            }
            foreach (string filePath in Directory.EnumerateFiles(parentFolder))
            {
                BuildMapping(filePath);
            }

            // Brotli files are mapped only when both the folder and its manifest exist, and the
            // manifest is loaded before those files are enumerated.
            if (!Directory.Exists(brotliFolder) || !File.Exists(brotliManifitsFilePath))
            {
                return;
            }
            BrotliHashMappings = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(brotliManifitsFilePath));

            foreach (string filePath in Directory.EnumerateFiles(brotliFolder))
            {
                BuildMapping(filePath);
            }
        }

        /// <summary>
        /// With minifyContent set, a sibling ".min" file is preferred when it exists. For example,
        /// "/b/abc.js" with filetype ".js" becomes "/b/abc.min.js", because TrimStart removes the
        /// leading dot.
        /// </summary>
        private async ValueTask<string> ReadFileBundleFromDisk(string fullFilePath, string filetype, bool minifyContent = true)
        {
            string resultFile = fullFilePath;

            if (minifyContent)
            {
                string minifyFile = fullFilePath.Substring(0, fullFilePath.LastIndexOf('.')) + ".min." + filetype.TrimStart('.');
                if (File.Exists(minifyFile))
                    resultFile = minifyFile;
            }

            // Development reads through the FileUtils helper; every other environment reads the
            // text as UTF-8.
            if((CalraraEnvironment.Environment == CalraraHostingEnvironments.Development))
                return await FileUtils.ReadAllTextWithoutLockAsync(resultFile);

            return await File.ReadAllTextAsync(resultFile, Encoding.UTF8);
        }

        private async ValueTask<BrotliBundle> ReadBrotliFileBundleFromDisk(String fullFilePath, Guid resourceId, string fileType)
        {
            string bundleKey = GetBundleKey(resourceId, fileType);
            // A missing hash throws here, and GetBundleContent's catch turns that into one retry
            // followed by a rethrow.
            if (BrotliHashMappings.ContainsKey(bundleKey).IsFalse())
                throw new Exception($"Cant find BrotliHash for {fullFilePath}");
            string Hash = BrotliHashMappings[bundleKey];

            return new BrotliBundle(await File.ReadAllBytesAsync(fullFilePath), Hash);
        }

        /// <summary>
        /// Chooses among three paths. Brotli is used only when the caller wants minified content,
        /// accepts Brotli and a Brotli file is mapped. Otherwise a plain file is served, cached
        /// when minified and read fresh on every call when not. If neither map holds the key, the
        /// result is null.
        /// </summary>
        private async ValueTask<ICalraraBundleResourceData> GetBundleContent(Guid resourceId, string fileType, bool supportsBrotli, bool minifyContent, int retriedCount = 0)
        {
            try
            {
                ICalraraBundleResourceData bundleResourceData = null;

                string bundleKey = GetBundleKey(resourceId, fileType);
                if (minifyContent && supportsBrotli && BrotliFileMapping.ContainsKey(bundleKey))
                {
                    CalraraBundleBrotliResourceCacheFactory factory = new CalraraBundleBrotliResourceCacheFactory(BrotliFileMapping[bundleKey], resourceId, fileType, ReadBrotliFileBundleFromDisk);

                    // The Brotli entry uses its own cache key, so it never collides with the
                    // string entry for the same bundle.
                    BrotliBundle brotliBundle = await CacheHelper.Instance.GetOrSetAsync<BrotliBundle>(GetBrotliCacheKey(bundleKey), factory.SetItem);
                    bundleResourceData = new CalraraBundleBrotliResourceData(brotliBundle.Content, brotliBundle.Hash);
                }
                else if (BundleFileMapping.ContainsKey(bundleKey))
                {
                    string content = string.Empty;
                    string filePath = BundleFileMapping[bundleKey];
                    if (minifyContent)
                    {
                        CalraraBundleResourceCacheFactory factory = new CalraraBundleResourceCacheFactory(filePath, fileType, ReadFileBundleFromDisk);
                        // The factory always reads with minification on, so this cache entry holds
                        // the minified text when a ".min" file exists.
                        content = await CacheHelper.Instance.GetOrSetAsync<string>(GetCacheKey(bundleKey), factory.SetItem);
                    }
                    else
                    {
                        // Unminified content bypasses the cache entirely, so the file is read from
                        // disk on each such request.
                        content = await ReadFileBundleFromDisk(filePath, fileType, false);
                    }

                    bundleResourceData = new CalraraBundleStringResourceData(content);
                }
                else
                {
                    Logger.LogWarning("Missing requested bundle : " + bundleKey);
                }
                return bundleResourceData;
            }
            catch (Exception e)
            {
                // Allows exactly one retry: the recursive call passes 1, so a second failure is
                // rethrown to the caller.
                if (retriedCount >= 1)
                    throw;
                //Just incase Disk is being writtin
                Logger.LogWarning(e, "Have an exception when read bundle file " + GetBundleKey(resourceId, fileType) + ", retring once more time");

                return await GetBundleContent(resourceId, fileType, supportsBrotli, minifyContent, 1);
            }
        }

        /// <summary>
        /// Lowercases and drops a leading dot, so a Guid with ".JS" and one with "js" give the same
        /// "&lt;guid&gt;.js" key.
        /// </summary>
        private string GetBundleKey(Guid resourceId, string fileType)
        {
            return $"{resourceId}.{fileType.TrimStart('.')}".ToLowerInvariant();
        }

        private void OnDiskResourcesChanged(object sender, FileSystemEventArgs e)
        {
            Logger.LogInformation("Bundle change detected : " + e.FullPath);
            BuildMapping(e.FullPath, true);
        }

        /// <summary>
        /// Files whose name is not a Guid, and does not pass the StringExtensions prefix check, are
        /// only logged. For "&lt;guid&gt;.min.js" the name tested is "&lt;guid&gt;.min" and the
        /// extension is ".js", so both the plain and the minified file produce the same key.
        /// </summary>
        private void BuildMapping(string filePath, bool clearCache = false)
        {
            string extension = Path.GetExtension(filePath);
            string filename = Path.GetFileNameWithoutExtension(filePath);
            if (Guid.TryParse(filename, out Guid guidResort) || StringExtensions.TryGetPrefixGuid($"{filename}", out guidResort))
            {
                string bundleKey = GetBundleKey(guidResort, extension);

                bool isBrotli = false;
                // A file counts as Brotli only when its parent directory path ends with "brotli".
                if (Path.GetDirectoryName(filePath).EndsWith("brotli"))
                {
                    isBrotli = true;
                }

                if (isBrotli)
                {
                    BrotliFileMapping[bundleKey] = filePath;
                    if (clearCache)
                        CacheHelper.Instance.Remove(GetBrotliCacheKey(bundleKey));
                }
                else
                {
                    if (BundleFileMapping.ContainsKey(bundleKey))
                    {
                        // When the key already exists, a name ending in ".min" does not replace
                        // the stored path, so the plain file wins whatever order the enumeration
                        // returns.
                        if (filename.LastIndexOf(".min") == -1 || filename.LastIndexOf(".min") != filename.Length - 4)
                            BundleFileMapping[bundleKey] = filePath;
                    }
                    else
                        BundleFileMapping[bundleKey] = filePath;

                    // Eviction happens only for watcher events, so the next request rebuilds the
                    // entry from the new path.
                    if (clearCache)
                        CacheHelper.Instance.Remove(GetCacheKey(bundleKey));
                }

            }
            else
            {
                Logger.LogInformation($"Ignoring bundle resource file path: {filePath}");
            }
        }

        private string GetCacheKey(string key)
        {
            return GetType().FullName + "_" + key;
        }

        private string GetBrotliCacheKey(string key)
        {
            return GetType().FullName + "_brotli_" + key;
        }

        /// <summary>
        /// Captures the path and extension so the cache's one-argument callback can call
        /// ReadFileBundleFromDisk; the cache entry argument is not used.
        /// </summary>
        private class CalraraBundleResourceCacheFactory
        {
            private string _FilePath { get; }
            private string _FileExtension { get; }
            private Func<string, string, bool, ValueTask<string>> ReadFileFunc { get; }

            public CalraraBundleResourceCacheFactory(string filePath, string fileExtension, Func<string, string, bool, ValueTask<string>> readFileFunc)
            {
                _FilePath = filePath;
                _FileExtension = fileExtension;
                ReadFileFunc = readFileFunc;
            }

            public async Task<string> SetItem(ICalraraCacheEntry calraraCacheEntry)
            {
                return await ReadFileFunc(_FilePath, _FileExtension, true);
            }
        }

        /// <summary>
        /// Same role as the string factory, but it carries the resource id and type that
        /// ReadBrotliFileBundleFromDisk needs to look up the hash.
        /// </summary>
        private class CalraraBundleBrotliResourceCacheFactory
        {
            private string _FilePath { get; }
            private Guid _resourceId { get; }
            private string _fileType { get; }
            private Func<string, Guid, string, ValueTask<BrotliBundle>> ReadFileFunc { get; }

            public CalraraBundleBrotliResourceCacheFactory(string filePath, Guid resourceId, string fileType, Func<string, Guid, string, ValueTask<BrotliBundle>> readFileFunc)
            {
                _FilePath = filePath;
                _resourceId = resourceId;
                _fileType = fileType;
                ReadFileFunc = readFileFunc;
            }

            public async Task<BrotliBundle> SetItem(ICalraraCacheEntry calraraCacheEntry)
            {
                return await ReadFileFunc(_FilePath, _resourceId, _fileType);
            }
        }

        private class BrotliBundle
        {
            public byte[] Content { get; set; }
            public string Hash { get; set; }

            public BrotliBundle(byte[] content, string hash)
            {
                Content = content;
                Hash = hash;
            }
        }

        private class CalraraBundleStringResourceData : ICalraraBundleStringResourceData
        {
            private string _ContentHash { get; set; }
            private string _Content { get; set; }
            public CalraraBundleStringResourceData(string content)
            {
                _Content = content;
            }

            public string Content => _Content;

            /// <summary>
            /// Computes the MD5 of the content on first access and stores it; later reads return
            /// the stored value.
            /// </summary>
            public string ContentHash
            {
                get
                {
                    if (string.IsNullOrEmpty(_ContentHash))
                    {
                        _ContentHash = CommonUtils.CreateMd5Hash(Content);

                    }

                    return _ContentHash;
                }
            }
        }

        private class CalraraBundleBrotliResourceData : ICalraraBundleBrotliResourceData
        {
            private string _ContentHash { get; set; }
            private byte[] _Content { get; set; }
            public CalraraBundleBrotliResourceData(byte[] content, string contentHash)
            {
                _Content = content;
                _ContentHash = contentHash;
            }

            public byte[] Content => _Content;

            /// <summary>
            /// The hash comes from brotli.json and is never computed here, so an empty value throws
            /// when read.
            /// </summary>
            public string ContentHash
            {
                get
                {
                    if (string.IsNullOrEmpty(_ContentHash))
                    {
                        throw new ArgumentException("The content hash is null");
                    }

                    return _ContentHash;
                }
            }
        }
    }
}
