namespace Calrara.Fx.Contexts
{
    /// <summary>
    /// Authentication settings resolved for the current request.
    /// </summary>
    public interface ICalraraAuthenticationContext
    {
        /// <summary>
        /// True when anonymous access is allowed.
        /// </summary>
        bool AllowAnonymous { get; set; }

        /// <summary>
        /// True when mobile login is allowed.
        /// </summary>
        bool AllowMobileLogin { get; set; }
    }
}
