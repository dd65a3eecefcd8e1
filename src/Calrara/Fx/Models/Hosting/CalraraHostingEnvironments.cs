namespace Calrara.Fx.Models.Hosting
{
    /// <summary>
    /// Environments a Calrara service can run in.
    /// </summary>
    public enum CalraraHostingEnvironments
    {
        /// <summary>
        /// Local development.
        /// </summary>
        Development,

        /// <summary>
        /// Unit test runs.
        /// </summary>
        UnitTest,

        /// <summary>
        /// Staging.
        /// </summary>
        Staging,

        /// <summary>
        /// Production.
        /// </summary>
        Production
    }
}
