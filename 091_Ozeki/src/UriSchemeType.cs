namespace Ozeki;

/// <summary>
/// Http is 0, so an unset value means http only. Both covers either scheme and is the last value,
/// 2.
/// </summary>
public enum UriSchemeType : byte {

    /// <summary>
    /// Uniform Resource Identifier Scheme: http
    /// </summary>
    [OzA_NiceTypeName("http")] Http,

    /// <summary>
    /// Uniform Resource Identifier Scheme: https
    /// </summary>
    [OzA_NiceTypeName("https")] Https,

    /// <summary>
    /// Uniform Resource Identifier Scheme: both http and https
    /// </summary>
    [OzA_NiceTypeName("both")] Both

}
