/*
 * Resolves the current user's CalraraToken and writes it back as a cookie. On first read, it
 * decodes the token from a "CalraraTokenKey" parameter or cookie as base64url JSON, keeps that as
 * the original and uses a clone as the working token. When AbsoluteUrl is unset, an "AppOnly"
 * token is used instead. Setting Token writes or clears the cookie. The encrypt and decrypt
 * methods serialize the token with the passphrase from CalraraEncryptionSettings and throw when it
 * is absent.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Calrara.Fx.Contexts;
using Calrara.Fx.Models.AppSettings;
using Calrara.Fx.Models.Security;
using Calrara.Fx.NetCore.WebApp.Extensions;
using Calrara.Fx.Users;
using Calrara.Fx.Utilities;
using System;

namespace Calrara.Fx.NetCore.WebApp.Services
{
    internal class CalraraUserTokenProvider : ICalraraUserTokenProvider, IEncryptionUserTokenProvider
    {
        private HttpContext _httpContext;
        private CalraraToken _calraraToken;
        private CalraraToken _originalToken;
        /// <summary>
        /// Records an explicit null assignment, so a later read does not clone the cookie token
        /// back into the working token.
        /// </summary>
        private bool _nullSet;
        private ICalraraRequestContext CalraraRequestContext;
        private readonly ICalraraAuthenticationContext calraraAuthenticationContext;
        private IOptionsMonitor<CalraraEncryptionSettings> CalraraEncryptionSettings { get; }
        private ILogger<CalraraUserTokenProvider> Logger { get; }

        public CalraraUserTokenProvider(IHttpContextAccessor httpContextAccessor, IOptionsMonitor<CalraraEncryptionSettings> calraraEncryptionSettings, ICalraraRequestContext calraraRequestContext
            , ICalraraAuthenticationContext calraraAuthenticationContext, ILogger<CalraraUserTokenProvider> logger)
        {
            _httpContext = httpContextAccessor.HttpContext;
            CalraraRequestContext = calraraRequestContext;
            this.calraraAuthenticationContext = calraraAuthenticationContext;
            CalraraEncryptionSettings = calraraEncryptionSettings;
            Logger = logger;
        }

        public CalraraToken Token
        {
            get
            {
                EnsureCalraraTokenFromCookie();
                return _calraraToken;
            }
            set
            {
                //When it is app only, we don't have to save the token to the cookie
                if (_httpContext != null && _httpContext.Response != null && value?.TokenKey != "AppOnly")
                {
                    SetTokenCookieToResponse(_httpContext.Response, value);
                }
                _calraraToken = value;

                if (value.IsNull())
                {
                    _nullSet = true;
                }
            }
        }

        public CalraraToken OriginalToken
        {
            get
            {
                EnsureCalraraTokenFromCookie();
                return _originalToken;
            }
        }

        /// <summary>
        /// With no current token, an "AppOnly" token is encrypted in its place, so the result is
        /// never built from null.
        /// </summary>
        public string GetEncryptedToken()
        {
            string encryptedTokenString = null;
            if (CalraraEncryptionSettings.CurrentValue.IsNotNull() && CalraraEncryptionSettings.CurrentValue.Passphrase.IsNotNull())
            {
                var calraraToken = this.Token;
                if (calraraToken == null)
                {
                    calraraToken = new CalraraToken()
                    {
                        TokenKey = "AppOnly",
                    };
                }
                encryptedTokenString = SecurityUtils.Encrypt(JsonConvert.SerializeObject(calraraToken), CalraraEncryptionSettings.CurrentValue.Passphrase);
            }
            else
            {
                var msg = "The environment is missing CalraraEncryptionSettings or Passphrase in appsettings.";
                Logger.LogError(msg);
                throw new Exception(msg);
            }
            return encryptedTokenString;
        }

        public CalraraToken GetDecryptedToken(string encryptedToken)
        {
            CalraraToken token = null;
            if (CalraraEncryptionSettings.CurrentValue.IsNotNull() && CalraraEncryptionSettings.CurrentValue.Passphrase.IsNotNull())
            {
                // A null or blank input returns null without decrypting.
                if (!string.IsNullOrWhiteSpace(encryptedToken))
                {
                    token = JsonConvert.DeserializeObject<CalraraToken>(
                        SecurityUtils.Decrypt(encryptedToken, CalraraEncryptionSettings.CurrentValue.Passphrase)
                        );
                }
            }
            else
            {
                var msg = "The environment is missing CalraraEncryptionSettings or Passphrase in appsettings.";
                Logger.LogError(msg);
                throw new Exception(msg);
            }
            return token;
        }

        /// <summary>
        /// Loads the cookie only while _originalToken is null, so when no cookie is found the
        /// lookup is repeated on each access.
        /// </summary>
        private CalraraToken EnsureCalraraTokenFromCookie()
        {
            if (CalraraRequestContext.AbsoluteUrl.IsNull())
            {
                //No RequestBehavior inited, so it must be from app itself
                if (_calraraToken == null)
                {
                    _calraraToken = new CalraraToken
                    {
                        TokenKey = "AppOnly",
                    };
                }
            }
            else if (_httpContext.IsNotNull() && _originalToken.IsNull())
            {
                _originalToken = GetCalraraTokenFromRequestCookie(_httpContext);
                // The working token is a clone, so later changes to it leave OriginalToken
                // unchanged.
                if (_originalToken.IsNotNull() && _calraraToken.IsNull() && _nullSet.Is(false))
                {
                    _calraraToken = _originalToken.Clone() as CalraraToken;
                }
            }

            return _calraraToken;
        }

        public bool IsAppOnlyToken(CalraraToken token)
        {
            return token.IsNotNull() && token.TokenKey.IsNotNull() && token.TokenKey.Equals("AppOnly");
        }

        public bool IsAnonymousToken(CalraraToken token)
        {
            return token.IsNotNull() && token.TokenKey.IsNotNull() &&
                token.TokenKey.Equals(SharedConstants.Security.AnonymousUserName);
        }

        private CalraraToken GetCalraraTokenFromRequestCookie(HttpContext context)
        {
            // The value from GetCalraraParameter takes priority, and the request cookie is the
            // fallback.
            string encodedValue = context.GetCalraraParameter("CalraraTokenKey");
            if (encodedValue.IsNull())
            {
                encodedValue = context.Request.Cookies["CalraraTokenKey"];
            }

            //Decode token from header
            CalraraToken calraraToken = null;
            try
            {
                // Decoding or JSON failures are logged and give a null token rather than an
                // exception.
                if (!string.IsNullOrEmpty(encodedValue))
                {
                    calraraToken = JsonConvert.DeserializeObject<CalraraToken>(Base64UrlEncoder.Decode(encodedValue));
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to deserialize the Calrara Token.");
            }


            // An anonymous token is dropped when the authentication context does not allow
            // anonymous users.
            if (calraraToken != null && IsAnonymousToken(calraraToken))
            {
                if (!this.calraraAuthenticationContext.AllowAnonymous)
                {
                    return null;
                }
            }

            return calraraToken;
        }

        private void SetTokenCookieToResponse(HttpResponse response, CalraraToken token)
        {
            // Tokens with no key or the "AppOnly" key never write a cookie, and neither do
            // anonymous tokens that are not allowed.
            if (token != null)
            {
                if (IsAppOnlyToken(token) || token.TokenKey.IsNull())
                {
                    return;
                }
            }

            if (token != null && IsAnonymousToken(token))
            {
                if (!this.calraraAuthenticationContext.AllowAnonymous)
                {
                    return;
                }
            }

            string host = _httpContext.Request.Host.Host;
            //If host has more than two labels, strip the first label so the cookie applies to the parent domain
            if (host.Split('.').Length > 2)
            {
                // For example, "app.site.test" has three labels and becomes ".site.test", while
                // "localhost" and "site.test" are kept as they are.
                host = host.Substring(host.IndexOf("."));
            }

            var encodedValue = token != null ? token.GetEncodedValue() : string.Empty;

            // HttpOnly is turned off only for a token with ForDevIntent set. An empty value
            // expires now, which removes the cookie, and a non-empty value lasts 30 days. The
            // Partitioned attribute is carried inside the Path string.
            CookieOptions options = new CookieOptions()
            {
                //Allow development usages
                HttpOnly = token == null || token.ForDevIntent == false ? true : false,
                SameSite = SameSiteMode.None,
                Secure = true,
                Domain = host,
                Expires = !string.IsNullOrEmpty(encodedValue) ? DateTime.UtcNow.AddDays(30) : DateTime.UtcNow,
                Path = "/; Partitioned;"
            };

            //Set token cookie
            response.Cookies.Append("CalraraTokenKey", encodedValue, options);
        }
    }
}
