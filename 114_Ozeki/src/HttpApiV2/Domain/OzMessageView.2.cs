namespace Ozeki.HttpApiV2.Domain;

/// <summary>
/// Selects the representation of message data returned by the HTTP API.
/// Assignment: basic=1, statusOnly=2, full=3.
/// </summary>
public enum OzMessageView
{
    /// <summary>Caller did not specify a view.</summary>
    Unspecified = 0,

    /// <summary>Return basic message data.</summary>
    Basic = 1,

    /// <summary>Return only message status information.</summary>
    StatusOnly = 2,

    /// <summary>Return the fullest message representation.</summary>
    Full = 3
}
