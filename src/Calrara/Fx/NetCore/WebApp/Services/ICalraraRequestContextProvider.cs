using Calrara.Fx.Models.Language;

namespace Calrara.Fx.NetCore.WebApp.Services
{
  /// <summary>
  /// Keep track of the calrara request
  /// </summary>
  internal interface ICalraraRequestContextProvider
  {
    /// <summary>
    /// Internal setters that fill the request context read through ICalraraRequestContext, one call
    /// per value.
    /// </summary>
    void SetDebug(bool isdebug);

    void SetBrotli(bool brotli);

    void SetPath(string path);

    void SetAbsoluteUrl(string url);

    void SetReferer(string url);

    void SetUserAgent(string userAgent);

    void SetQuery(IQueryString query);

    void SetLang(LanguageTag lang);
  }
}
