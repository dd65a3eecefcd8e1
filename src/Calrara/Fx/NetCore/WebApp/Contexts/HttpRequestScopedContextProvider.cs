/*
 * Reads named parameters from the current HTTP request through GetCalraraParameter and collects
 * them into a dictionary keyed by lower-cased name.
 */
using Microsoft.AspNetCore.Http;
using Calrara.Fx.Contexts.Scoped;
using System.Collections.Generic;

namespace Calrara.Fx.NetCore.WebApp.Contexts
{
  internal class HttpRequestScopedContextProvider : IScopedContextProvider
  {
    private readonly HttpContext _httpContext;

    public HttpRequestScopedContextProvider(IHttpContextAccessor httpContextAccessor)
    {
      // The HttpContext is captured once at construction; if there is none, every lookup returns
      // null instead of throwing.
      _httpContext = httpContextAccessor.HttpContext;
    }

    public Dictionary<string, string> GetParams(IReadOnlyList<string> paramNames)
    {
      var paramCache = new Dictionary<string, string>();

      foreach (var paramName in paramNames)
      {
        var paramNameInLowerCase = paramName.ToLower();

        // Names that differ only in case, e.g. Lang and lang, are looked up once, using the first
        // spelling met, and stored under the lower-cased key.
        if (!paramCache.ContainsKey(paramNameInLowerCase))
        {
          var paramValue = GetParamValue(paramName);
          paramCache.Add(paramNameInLowerCase, paramValue);
        }
      }
      return paramCache;
    }

    public string GetParamValue(string paramName)
    {
      return _httpContext?.GetCalraraParameter(paramName);
    }
  }
}
