namespace Calrara.Fx.Contexts
{
    /// <summary>
    /// The Calrara context of the current request.
    /// </summary>
    public interface ICalraraContext
    {
        /// <summary>
        /// The authenticated identity.
        /// </summary>
        string Identity { get; set; }
    }
}
