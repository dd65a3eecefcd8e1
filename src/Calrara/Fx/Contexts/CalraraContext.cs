namespace Calrara.Fx.Contexts
{
    /// <summary>
    /// The request's Calrara context: the signed-in identity, set by authentication.
    /// </summary>
    internal class CalraraContext : ICalraraContext
    {
        public string Identity { get; set; }
    }
}
