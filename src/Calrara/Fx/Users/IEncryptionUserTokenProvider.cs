using Calrara.Fx.Models.Security;

namespace Calrara.Fx.Users
{
    /// <summary>
    /// Encrypts and decrypts user tokens for passing between services.
    /// </summary>
    public interface IEncryptionUserTokenProvider
    {
        /// <summary>
        /// Gets the current token, encrypted.
        /// </summary>
        string GetEncryptedToken();

        /// <summary>
        /// Decrypts a token.
        /// </summary>
        CalraraToken GetDecryptedToken(string encryptedToken);
    }
}
