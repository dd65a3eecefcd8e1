using System;

namespace Calrara.Fx.Contexts.Scoped
{
    /// <summary>
    /// The request's scoped values, filled from the request when the request starts.
    /// </summary>
    internal class CalraraScopedContext : ICalraraScopedContext
    {
        internal const string BusinessProfileIdParam = "BusinessProfileId";
        internal const string ClientIdParam = "ClientId";
        internal const string ClientSecretParam = "ClientSecret";

        public Guid BusinessProfileId { get; internal set; }
        public string ClientId { get; internal set; }
        public string ClientSecret { get; internal set; }
    }
}
