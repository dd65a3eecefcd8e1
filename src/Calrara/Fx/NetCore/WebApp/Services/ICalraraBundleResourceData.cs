namespace Calrara.Fx.NetCore.WebApp.Services
{
  /// <summary>
  /// Shared base for string and byte bundle data. ContentHash identifies the content independently
  /// of its form.
  /// </summary>
  public interface ICalraraBundleResourceData
  {
    /// <summary>
    /// Content hash
    /// </summary>
    string ContentHash { get; }
  }
}
