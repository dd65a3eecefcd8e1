/*
 * Tracks cache keys for the current browser session in short-lived cookies instead of server
 * state. On first use, the numbered request cookies are joined, deserialized, trimmed of entries
 * older than 30 seconds and flattened into a dictionary keyed by key hash, and the request cookies
 * are queued for deletion. EnsureKey maps a hash to this instance's current item and writes the
 * whole dictionary back as numbered cookies that expire after 30 seconds.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using Calrara.Fx;
using Calrara.Fx.Caching;
using Calrara.Fx.Models.Caching;
using Calrara.Fx.NetCore.WebApp.Extensions;
using Calrara.Fx.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Calrara.Fx.NetCore.WebApp.Services
{
    internal class SessionCacheStateManager : ISessionCacheStateManager
    {
        /// <summary>
        /// Used twice: as the lifetime of each written cookie and as the age limit when trimming
        /// entries read back.
        /// </summary>
        private const int CacheStateExpirationSeconds = 30;
        /// <summary>
        /// Longest JSON piece put in one cookie; a longer value is split and each non-final piece
        /// gets NextToken appended.
        /// </summary>
        private const int MaxCookieLength = 3900;
        /// <summary>
        /// Continuation marker: a cookie value ending with it means the next numbered cookie holds
        /// more of the JSON.
        /// </summary>
        private const string NextToken = "00o00m00n00i00a";
        private HttpContext HttpContext { get; }
        private ILogFileWriter LogFileWriter { get; }
        private ILogger<SessionCacheStateManager> Logger { get; }
        /// <summary>
        /// Null until EnsureSessionCacheDictionary loads it; keys are hashes from GetKeyHash, not
        /// raw cache keys.
        /// </summary>
        private Dictionary<string, SessionCacheStateItem> _cacheKeysDictionary;
        /// <summary>
        /// Created on the first EnsureKey of this instance and shared by every key ensured
        /// afterwards.
        /// </summary>
        private SessionCacheStateItem _currentSessionCacheItem;
        public SessionCacheStateManager(IHttpContextAccessor httpContextAccessor, ILogFileService logFileService, ILogger<SessionCacheStateManager> logger)
        {
            this.HttpContext = httpContextAccessor.HttpContext;
            this.LogFileWriter = logFileService.CreateWriter(nameof(SessionCacheStateManager));
            this.Logger = logger;
        }
        public bool ContainsKey(string cacheKey)
        {
            var cacheKeysDictionary = this.EnsureSessionCacheDictionary();
            var keyHash = this.GetKeyHash(cacheKey);
            return cacheKeysDictionary.ContainsKey(keyHash);
        }
        /// <summary>
        /// Records the key's hash in the current item, points the dictionary entry for that hash at
        /// it, and rewrites the cookies right away, so each call emits Set-Cookie headers for the
        /// whole state.
        /// </summary>
        public void EnsureKey(string cacheKey)
        {
            var cacheKeysDictionary = this.EnsureSessionCacheDictionary();
            _currentSessionCacheItem = _currentSessionCacheItem ?? new SessionCacheStateItem();
            var keyHash = this.GetKeyHash(cacheKey);
            _currentSessionCacheItem.SetCacheItem(keyHash);
            if (cacheKeysDictionary.ContainsKey(keyHash))
            {
                // The item this hash was mapped to loses it from its CacheKeyHashes before the
                // entry is pointed at the current item.
                cacheKeysDictionary[keyHash].CacheKeyHashes.Remove(keyHash);
            }
            cacheKeysDictionary[keyHash] = _currentSessionCacheItem;
            this.LogFileWriter.WriteLine($"Ensure key in Session for key {cacheKey} - Hash: {keyHash} - Date: {_currentSessionCacheItem.ModifiedAt} ");
            this.PersistCacheStateIntoCookie(cacheKeysDictionary);
        }
        /// <summary>
        /// Loading already drops expired entries; this only rewrites the cookies so the trimmed
        /// state reaches the browser, and does nothing when no entries are left.
        /// </summary>
        public void TrimDownExpiredItems()
        {
            var cacheKeysDictionary = this.EnsureSessionCacheDictionary();
            if (cacheKeysDictionary.Any())
            {
                this.PersistCacheStateIntoCookie(cacheKeysDictionary);
            }
        }
        /// <summary>
        /// Returns early when there is no request or response or nothing to store, so an empty
        /// state writes no cookies.
        /// </summary>
        private void PersistCacheStateIntoCookie(Dictionary<string, SessionCacheStateItem> cacheDictionary)
        {
            if (this.HttpContext == null || 
                this.HttpContext.Request == null ||
               this.HttpContext.Response == null ||
                cacheDictionary == null || cacheDictionary.Count == 0)
            {
                return;
            }
            try
            {
                // Drops every Set-Cookie header of this response whose text starts with the state
                // cookie name, including the deletions queued while reading, before the new chunks
                // are appended.
                this.CleanExistingSessionCacheStateCookies();
                var domain = this.HttpContext.Request.Host.Host;
                // A host with more than two labels loses its first label, keeping the dot:
                // "app.example.com" becomes ".example.com", so sibling subdomains share the
                // cookie. "example.com", "localhost" and an IP address are kept as they are.
                if (domain.Split('.').Length > 2 && !IPAddress.TryParse(domain, out _))
                {
                    domain = domain.Substring(domain.IndexOf("."));
                }
                var value = JsonConvert.SerializeObject(SessionCacheState.BuildCacheState(cacheDictionary));
                var index = 0;
                // Example: 8000 characters of JSON give cookie 1 with 3900 characters plus the
                // marker, cookie 2 with the next 3900 plus the marker, and cookie 3 with the last
                // 200 unmarked.
                do
                {
                    index++;
                    var chunk = value;
                    if (value.Length > MaxCookieLength)
                    {
                        chunk = value.Substring(0, MaxCookieLength);
                        value = value.Substring(chunk.Length);
                        chunk += NextToken;
                    }
                    else
                    {
                        value = String.Empty;
                    }
                    this.SetCookie(chunk, domain, index);
                } while (value.IsNotNull());
            }
            catch (Exception exception)
            {
                this.Logger.LogError(exception, $"Error occurred in {nameof(this.PersistCacheStateIntoCookie)}");
                this.LogFileWriter.WriteLine($"Error occurred in {nameof(this.PersistCacheStateIntoCookie)} - {exception}");          
            }
        }
        /// <summary>
        /// Cookies are readable by page script (HttpOnly off) and sent cross-site; browsers only
        /// accept SameSite None together with Secure.
        /// </summary>
        private void SetCookie(String value, String domain, int index)
        {
            var cookieName = GetCookieName(index);
            var option = new CookieOptions
            {
                HttpOnly = false,
                SameSite = SameSiteMode.None,
                Secure = true,
                Domain = domain,
                Expires = DateTime.UtcNow.AddSeconds(CacheStateExpirationSeconds)
            };
            this.HttpContext.Response.Cookies.Append(cookieName, value, option);
        }
        private void CleanExistingSessionCacheStateCookies()
        {
            StringValues newCookies = StringValues.Empty;
            var currentCookies = this.HttpContext.Response.Headers.SetCookie;
            foreach (var currentCookie in currentCookies)
            {               
                if (!currentCookie.StartsWith(SessionCacheState.SessionCacheStateCookieName))
                {
                    newCookies = StringValues.Concat(newCookies, currentCookie);
                }
            }
            this.HttpContext.Response.Headers.SetCookie = newCookies;
        }
        /// <summary>
        /// Loads the state once per instance; a missing or unreadable cookie yields an empty
        /// dictionary, so callers always get a non-null map.
        /// </summary>
        private Dictionary<string, SessionCacheStateItem> EnsureSessionCacheDictionary()
        {
            if (this._cacheKeysDictionary == null)
            {
                var cacheStateString = GetCacheStateStringFromRequestCookie();
                if (cacheStateString.IsNotNull())
                {
                    try
                    {
                        var cacheStateValue = JsonConvert.DeserializeObject<SessionCacheState>(cacheStateString);
                        // Entries older than CacheStateExpirationSeconds are removed before
                        // flattening, so they never reach the dictionary.
                        cacheStateValue.TrimDownExpiredItems(CacheStateExpirationSeconds);
                        this._cacheKeysDictionary = cacheStateValue.GetFlatCacheHashes();
                    }
                    catch (Exception exception)
                    {
                        this.Logger.LogError(exception, $"Failed to deserialize SessionCacheState cookie value.");
                    }
                }
                if (this._cacheKeysDictionary == null)
                {
                    this._cacheKeysDictionary = new Dictionary<string, SessionCacheStateItem>();
                }
            }
            return this._cacheKeysDictionary;
        }
        /// <summary>
        /// Reads the cookie with this index and, when it ends with NextToken, recurses into index +
        /// 1 and appends that chunk after stripping the marker; every cookie read is deleted in the
        /// response.
        /// </summary>
        private string GetCacheStateStringFromRequestCookie(int index = 1)
        {
            if (this.HttpContext == null ||  this.HttpContext.Request == null)
            {
                return string.Empty;
            }
            var cookieName = this.GetCookieName(index);
            var result = this.HttpContext.Request.Cookies[cookieName];
            if (result.IsNotNull())
            {
                this.HttpContext.Response.Cookies.Delete(cookieName);
                if (result.EndsWith(NextToken))
                {
                    // Example: cookie 1 = "ab" plus the marker and cookie 2 = "cd" combine to
                    // "abcd".
                    var nextChunk = this.GetCacheStateStringFromRequestCookie(index + 1);
                    result = result.Substring(0, (result.Length - NextToken.Length));
                    result += nextChunk;
                }
            }
            return result;
        }
        private string GetCookieName(int index)
        {
            return $"{SessionCacheState.SessionCacheStateCookieName}{index}";
        }
        private string GetKeyHash(string key)
        {
            return key.CreateMd5Hash();
        }
    }
}
