namespace Calrara.Fx.Models
{
    /// <summary>
    /// URL scheme to prefix a host name with.
    /// </summary>
    public enum SchemaPrefix
    {
        /// <summary>
        /// "https://"
        /// </summary>
        Https,

        /// <summary>
        /// "http://"
        /// </summary>
        Http
    }
}
