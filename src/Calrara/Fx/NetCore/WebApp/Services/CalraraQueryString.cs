using System.Collections.Generic;

namespace Calrara.Fx.NetCore.WebApp.Services
{
    /// <summary>
    /// The request's query string, raw and as key/value pairs.
    /// </summary>
    internal class CalraraQueryString : IQueryString
    {
        public CalraraQueryString(string value, Dictionary<string, string> keyValue)
        {
            Value = value;
            KeyValue = keyValue;
        }

        public string Value { get; }

        public Dictionary<string, string> KeyValue { get; }
    }
}
