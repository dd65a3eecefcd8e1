/*
 * Declares bundle resource data whose content is a byte array, alongside the inherited hash.
 */
namespace Calrara.Fx.NetCore.WebApp.Services
{
  public interface ICalraraBundleBrotliResourceData : ICalraraBundleResourceData
  {
    /// <summary>
    /// Content
    /// </summary>
    byte[] Content { get; }
  }
}
