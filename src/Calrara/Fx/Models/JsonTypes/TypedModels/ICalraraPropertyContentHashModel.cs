namespace Calrara.Fx.Models.JsonTypes.TypedModels
{
    /// <summary>
    /// A model holding the hash of a result, used for response caching.
    /// </summary>
    public interface ICalraraPropertyContentHashModel
    {
        /// <summary>
        /// Hash of the last result.
        /// </summary>
        string ResultHash { get; set; }
    }
}
