namespace Ozeki
{
    /// <summary>Decryption result.</summary>
    public enum OzDecryptResult
    {
        /// <summary>Successful decryption</summary>
        Success,

        /// <summary>Corrupted encrypted data</summary>
        CorruptedData,

        /// <summary>Wrong secret</summary>
        WrongPassword,

        /// <summary>Incompatible data version (not encrypted by data manager or version is too old)</summary>
        Incompatible,

        /// <summary>No encrypted data is available</summary>
        EmptyData,

        // Other names the callers use for the same results
        Ok = Success, DecryptionOk = Success, NotEncryptedMessage = Incompatible
    }
}
