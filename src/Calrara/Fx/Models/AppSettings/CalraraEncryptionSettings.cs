namespace Calrara.Fx.Models.AppSettings
{
    /// <summary>
    /// Encryption settings bound from configuration.
    /// </summary>
    public class CalraraEncryptionSettings
    {
        /// <summary>
        /// Passphrase used to encrypt and decrypt tokens.
        /// </summary>
        public string Passphrase { get; set; }
    }
}
