using System.Collections.Generic;

namespace Calrara.Fx.NetCore.WebApp
{
  /// <summary>
  /// was created to reuse strings when building the app under ConfigureServices(IServiceCollection services)
  /// </summary>
  public static class Constants
  {
    /// <summary>
    /// Paths
    /// </summary>
    public static class Paths
    {
      /// <summary>
      /// Paths here are root-relative and begin with a slash.
      /// </summary>
      public const string ViewsRoot = "/views";

      /// <summary>
      /// Definition of outputPath for Calrara bundles
      /// </summary>
      public const string OutputCalraraBundle = "/calrara/dist/bundles";

      /// <summary>
      /// Definition of outputPath for Calrara fonts
      /// </summary>
      public const string OutputCalraraFont = "/calrara/dist/fonts";

      /// <summary>
      /// Definition of outputPath for Calrara images
      /// </summary>
      public const string OutputCalraraImage = "/calrara/dist/images";

      /// <summary>
      /// List of paths that should never be routed to the root of the application. 
      /// These routes are also set when the ASP.NET Core limits the routing to the root if JS is active.
      /// </summary>
      public static List<string> IgnoredCatchAllPaths = new List<string>
      {
            "api",
            "account",
            "calrara",
            "favicon.ico",
            "images",
            "swagger",
            "logout",
            "requestaccount"
      };
    }

    /// <summary>
    /// CorsPolicy
    /// </summary>
    public static class CorsPolicy
    {
      /// <summary>
      /// Cors for calrara site
      /// </summary>
      public const string AllowCalrara = "AllowCalrara";
    }

    /// <summary>
    /// FilterMessages
    /// </summary>
    public static class FilterMessages
    {
      /// <summary>
      /// When business profile is not valid for the request
      /// </summary>
      public const string InvalidBusinessProfile = "The request doesn't contains a valid business profile id";
    }

    /// <summary>
    /// Names of request parameters read through the scoped context.
    /// </summary>
    public static class Parameters
    {
      /// <summary>
      /// Kept lowercase, which matches the lowercase keys that
      /// HttpRequestScopedContextProvider.GetParams returns.
      /// </summary>
      public const string Referer = "referer";
    }
  }
}
