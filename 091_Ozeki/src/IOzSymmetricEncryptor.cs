namespace Ozeki
{
    /// <summary>
    /// This interface represents a symmetric encryptor.
    /// </summary>
    public interface IOzSymmetricEncryptor : IDisposable
    {
        /// <summary>
        /// Set security key.
        /// </summary>
        /// <param name="key">Encryption key</param>
        void SetSecurityKey(string key);

        /// <summary>
        /// Encrupt bytes.
        /// </summary>
        /// <param name="toEncrypt">Bytes to encrypt.</param>
        /// <returns>Ecrypted bytes.</returns>
        byte[] EncryptBytesToBytes(byte[] toEncrypt);

        /// <summary>
        /// Decrypt bytes.
        /// </summary>
        /// <param name="toDecrypt">Bytes to decrypt.</param>
        /// <returns>Decrypted bytes.</returns>
        byte[] DecryptBytesToBytes(byte[] toDecrypt);
    }
}
