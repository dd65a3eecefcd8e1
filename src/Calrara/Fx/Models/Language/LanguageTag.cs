namespace Calrara.Fx.Models.Language
{
    /// <summary>
    /// Supported languages.
    /// </summary>
    public enum LanguageTag
    {
        /// <summary>
        /// English (United States).
        /// </summary>
        EnUs,

        /// <summary>
        /// Swedish (Sweden).
        /// </summary>
        SvSe,

        /// <summary>
        /// German (Germany).
        /// </summary>
        DeDe,

        /// <summary>
        /// French (France).
        /// </summary>
        FrFr
    }
}
