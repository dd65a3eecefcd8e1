using System;

namespace Calrara.Fx.Contexts.Scoped
{
    /// <summary>
    /// Values of the current scope (request).
    /// </summary>
    public interface ICalraraScopedContext
    {
        /// <summary>
        /// The business profile of the scope, Guid.Empty when none.
        /// </summary>
        Guid BusinessProfileId { get; }

        /// <summary>
        /// The client id sent with the request.
        /// </summary>
        string ClientId { get; }

        /// <summary>
        /// The client secret sent with the request.
        /// </summary>
        string ClientSecret { get; }
    }
}
