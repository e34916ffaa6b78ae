namespace Ozeki;

/// <summary>
/// The RawProgress structure indicates the progress in bytes or an interation.
/// </summary>
public struct RawProgress
{
    /// <summary>
    /// The actual progress in bytes.
    /// </summary>
    public long Progress;

    /// <summary>
    /// The total progress in bytes.
    /// </summary>
    public long Size;
}
