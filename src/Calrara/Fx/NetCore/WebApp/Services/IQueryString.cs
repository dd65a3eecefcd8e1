using System.Collections.Generic;

namespace Calrara.Fx.NetCore.WebApp.Services
{
  /// <summary>
  /// Query string kept both as the raw value and as key/value pairs.
  /// </summary>
  public interface IQueryString
  {

    /// <summary>
    /// The query value
    /// </summary>
    string Value { get; }

    /// <summary>
    /// Key/Value representations
    /// </summary>
    Dictionary<string, string> KeyValue { get; }
  }
}
