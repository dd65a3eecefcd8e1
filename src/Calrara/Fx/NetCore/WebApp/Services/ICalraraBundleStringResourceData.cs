/*
 * Declares bundle resource data whose content is a string, alongside the inherited hash.
 */
namespace Calrara.Fx.NetCore.WebApp.Services
{
  public interface ICalraraBundleStringResourceData : ICalraraBundleResourceData
  {
    /// <summary>
    /// Content
    /// </summary>
    string Content { get; }
  }
}
