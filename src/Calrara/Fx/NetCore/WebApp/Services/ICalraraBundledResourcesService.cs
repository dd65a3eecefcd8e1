using System;
using System.Threading.Tasks;

namespace Calrara.Fx.NetCore.WebApp.Services
{
  /// <summary>
  /// Downloads/load external js/css
  /// </summary>
  public interface ICalraraBundledResourcesService
  {
    /// <summary>
    /// Get Bundled resources properties
    /// </summary>
    ValueTask<ICalraraBundleResourceData> GetBundleResource(Guid resourceId, string filetype, bool supportsBrotli, bool minified);
  }
}
