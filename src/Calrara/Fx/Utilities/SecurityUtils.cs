/*
 * Encrypt and Decrypt share only the size constants and DeriveKey, so the byte layout they write
 * and read stays in step only while both methods use the same sizes and order. Encrypt derives a
 * key from a new salt and seals the text with AesGcm, then packs the pieces. Decrypt cuts the
 * pieces out again, derives the same key from the stored salt and lets AesGcm check the tag.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Calrara.Fx.Utilities
{
    /// <summary>
    /// Passphrase-based encryption. AES-GCM with a 256-bit key derived from the passphrase and a
    /// random salt by PBKDF2 (SHA-256). The result is Base64 of salt + nonce (IV) + ciphertext +
    /// authentication tag.
    /// </summary>
    public static class SecurityUtils
    {
        private const int SaltSize = 16;
        private const int NonceSize = 12;
        private const int TagSize = 16;
        private const int KeySize = 32;
        private const int Iterations = 10000;

        /// <summary>
        /// Encrypts the text with the passphrase.
        /// </summary>
        public static string Encrypt(string plainText, string passphrase)
        {
            ArgumentNullException.ThrowIfNull(plainText);
            ArgumentException.ThrowIfNullOrEmpty(passphrase);

            // Both values are new on each call, so the same text and passphrase give different
            // output each time; both are stored in the result for Decrypt.
            var salt = RandomNumberGenerator.GetBytes(SaltSize);
            var nonce = RandomNumberGenerator.GetBytes(NonceSize);
            var plainBytes = Encoding.UTF8.GetBytes(plainText);
            // GCM ciphertext is as long as the plaintext, so an empty string gives no cipher
            // bytes.
            var cipherBytes = new byte[plainBytes.Length];
            var tag = new byte[TagSize];

            var key = DeriveKey(passphrase, salt);
            try
            {
                using var aes = new AesGcm(key, TagSize);
                aes.Encrypt(nonce, plainBytes, cipherBytes, tag);
            }
            finally
            {
                // Runs in finally so the key bytes are cleared even when encryption throws.
                CryptographicOperations.ZeroMemory(key);
            }

            // For a 5-byte UTF-8 text the buffer is 16 + 12 + 5 + 16 = 49 bytes before Base64.
            var result = new byte[SaltSize + NonceSize + cipherBytes.Length + TagSize];
            Buffer.BlockCopy(salt, 0, result, 0, SaltSize);
            Buffer.BlockCopy(nonce, 0, result, SaltSize, NonceSize);
            Buffer.BlockCopy(cipherBytes, 0, result, SaltSize + NonceSize, cipherBytes.Length);
            Buffer.BlockCopy(tag, 0, result, SaltSize + NonceSize + cipherBytes.Length, TagSize);
            return Convert.ToBase64String(result);
        }

        /// <summary>
        /// Decrypts text produced by <see cref="Encrypt"/> with the same passphrase. Throws
        /// CryptographicException when the passphrase is wrong or the data was changed.
        /// </summary>
        public static string Decrypt(string encryptedText, string passphrase)
        {
            ArgumentNullException.ThrowIfNull(encryptedText);
            ArgumentException.ThrowIfNullOrEmpty(passphrase);

            // Input that is not valid Base64 throws FormatException here, before the length check.
            var data = Convert.FromBase64String(encryptedText);
            // 44 bytes is the shortest valid input, which is the output for an empty plaintext.
            if (data.Length < SaltSize + NonceSize + TagSize)
            {
                throw new CryptographicException("The encrypted text is too short.");
            }

            // These offsets mirror the copies in Encrypt; changing the order or a size in one
            // method alone breaks decryption of existing text.
            var cipherLength = data.Length - SaltSize - NonceSize - TagSize;
            var salt = new ReadOnlySpan<byte>(data, 0, SaltSize);
            var nonce = new ReadOnlySpan<byte>(data, SaltSize, NonceSize);
            var cipherBytes = new ReadOnlySpan<byte>(data, SaltSize + NonceSize, cipherLength);
            var tag = new ReadOnlySpan<byte>(data, SaltSize + NonceSize + cipherLength, TagSize);
            var plainBytes = new byte[cipherLength];

            var key = DeriveKey(passphrase, salt.ToArray());
            try
            {
                using var aes = new AesGcm(key, TagSize);
                aes.Decrypt(nonce, cipherBytes, tag, plainBytes);
            }
            finally
            {
                CryptographicOperations.ZeroMemory(key);
            }

            return Encoding.UTF8.GetString(plainBytes);
        }

        private static byte[] DeriveKey(string passphrase, byte[] salt)
        {
            // The same passphrase and salt always give the same 32-byte key, so changing
            // Iterations or the hash makes earlier output undecryptable.
            return Rfc2898DeriveBytes.Pbkdf2(passphrase, salt, Iterations, HashAlgorithmName.SHA256, KeySize);
        }
    }
}
