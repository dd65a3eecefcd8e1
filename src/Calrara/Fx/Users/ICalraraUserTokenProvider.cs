using Calrara.Fx.Models.Security;

namespace Calrara.Fx.Users
{
    /// <summary>
    /// Reads and stores the token of the current user.
    /// </summary>
    public interface ICalraraUserTokenProvider
    {
        /// <summary>
        /// The current token; setting it stores it for the session.
        /// </summary>
        CalraraToken Token { get; set; }

        /// <summary>
        /// The token the request arrived with.
        /// </summary>
        CalraraToken OriginalToken { get; }

        /// <summary>
        /// True when the token is the app-only token.
        /// </summary>
        bool IsAppOnlyToken(CalraraToken token);

        /// <summary>
        /// True when the token is the anonymous token.
        /// </summary>
        bool IsAnonymousToken(CalraraToken token);
    }
}
