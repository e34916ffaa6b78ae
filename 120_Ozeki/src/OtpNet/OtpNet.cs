namespace OtpNet;

/// <summary>
/// The numeric values are fixed at zero and one, so stored or serialized values keep their meaning
/// if members are reordered.
/// </summary>
public enum OtpType
{
    // Summary:
    //     Time-Based One-Time Password.
    Totp = 0,
    //
    // Summary:
    //     HMAC-Based One-Time Password.
    Hotp = 1
}

/// <summary>
/// Interface for key computation.
/// </summary>
public interface IKeyProvider
{
    // Summary:
    //     Computes hash using the underlying key.
    //
    // Parameters:
    //   mode:
    //     The mode to use.
    //
    //   data:
    //     The data to process.
    //
    // Returns:
    //     The computed hash.
    byte[] ComputeHmac(OtpHashMode mode, byte[] data);
}


/// <summary>
/// Enum of all supported Hmac hashing modes.
/// </summary>
public enum OtpHashMode
{
    // Summary:
    //     Hmac using the SHA1 hash algorithm.
    Sha1 = 0,
    //
    // Summary:
    //     Hmac using the SHA256 hash algorithm.
    Sha256 = 1,
    //
    // Summary:
    //     Hmac using the SHA512 hash algorithm.
    Sha512 = 2
}
