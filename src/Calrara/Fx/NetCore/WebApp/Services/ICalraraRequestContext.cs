using Calrara.Fx.Models.Language;

namespace Calrara.Fx.NetCore.WebApp.Services
{
  /// <summary>
  /// Keep track of the calrara request
  /// </summary>
  public interface ICalraraRequestContext
  {
    /// <summary>
    /// If we are in DEBUG mode or not
    /// </summary>
    bool IsDebug { get; }


    /// <summary>
    /// If we are in Brotli compression mode or not
    /// </summary>
    bool Brotli { get; }

    /// <summary>
    /// Http path
    /// </summary>
    string Path { get; }

    /// <summary>
    /// Http path and querystring
    /// </summary>
    string AbsoluteUrl { get; }

    /// <summary>
    /// Referer url
    /// </summary>
    string Referer { get; }

    /// <summary>
    /// UserAgent header
    /// </summary>
    string UserAgent { get; }

    /// <summary>
    /// Requested lang
    /// </summary>
    LanguageTag? Lang { get; }

    /// <summary>
    /// Querystring information
    /// </summary>
    IQueryString QueryString { get; }
  }
}
