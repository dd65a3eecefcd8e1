using Microsoft.Extensions.Options;

namespace Calrara.Fx.NetCore.WebApp.Tests
{
    /// <summary>
    /// Options that a test sets directly.
    /// </summary>
    public class StaticOptionsMonitor<T>(T options) : IOptionsMonitor<T>
    {
        public T CurrentValue => options;
        public T Get(string name) => options;
        public IDisposable OnChange(Action<T, string> listener) => null;
    }
}
