namespace Calrara.Fx.Models.Apps
{
    /// <summary>
    /// A route registered for an app instance.
    /// </summary>
    public class AppRoute
    {
        /// <summary>
        /// True when the route may be used anonymously.
        /// </summary>
        public bool AllowAnonymous { get; set; }

        /// <summary>
        /// True when mobile login is allowed on the route.
        /// </summary>
        public bool AllowMobileLogin { get; set; }
    }
}
