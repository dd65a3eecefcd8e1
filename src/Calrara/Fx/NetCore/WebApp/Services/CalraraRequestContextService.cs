/*
 * Holds per-request values such as path, URL, language, query and debug and Brotli flags.
 * Consumers read them through properties, and they are set through the Set methods.
 * CalraraUserTokenProvider treats a null AbsoluteUrl as a call that does not come from a request.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Calrara.Fx.Contexts;
using Calrara.Fx.Models.Language;

namespace Calrara.Fx.NetCore.WebApp.Services
{
    internal class CalraraRequestContextService : ICalraraRequestContext, ICalraraRequestContextProvider
    {
        public bool IsDebug { get; private set; }
        public bool Brotli { get; private set; }
        public string Path { get; private set; }
        public string AbsoluteUrl { get; set; }
        public string Referer { get; set; }
        public string UserAgent { get; set; }
        /// <summary>
        /// Stays null until SetLang is called.
        /// </summary>
        public LanguageTag? Lang { get; private set; }
        public IQueryString QueryString { get; private set; }

        public void SetDebug(bool isDebug)
        {
            IsDebug = isDebug;
        }

        public void SetBrotli(bool brotli)
        {
            Brotli = brotli;
        }

        public void SetPath(string path)
        {
            Path = path;
        }

        public void SetAbsoluteUrl(string url)
        {
            AbsoluteUrl = url;
        }

        public void SetReferer(string referer)
        {
            Referer = referer;
        }

        public void SetUserAgent(string userAgent)
        {
            UserAgent = userAgent;
        }

        public void SetLang(LanguageTag lang)
        {
            Lang = lang;
        }

        public void SetQuery(IQueryString query)
        {
            this.QueryString = query;
        }

        public CalraraRequestContextService()
        {
        }
    }
}
