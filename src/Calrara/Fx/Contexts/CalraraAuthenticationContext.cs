namespace Calrara.Fx.Contexts
{
    /// <summary>
    /// What the app route of the request allows, set by authentication.
    /// </summary>
    internal class CalraraAuthenticationContext : ICalraraAuthenticationContext
    {
        public bool AllowAnonymous { get; set; }
        public bool AllowMobileLogin { get; set; }
    }
}
