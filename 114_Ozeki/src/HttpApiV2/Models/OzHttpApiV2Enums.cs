namespace Ozeki.HttpApiV2.Models;

/// <summary>
/// Message folder types as wire-string literals.
/// Wire literal: type: "inbox"|"outbox"|"postponed"|"sent"|"notSent"|"deleted"
/// </summary>
public enum OzMessageFolder
{
    /// <summary>
    /// Member order sets the underlying values, so append new folders rather than inserting.
    /// </summary>
    Inbox,
    Outbox,
    Postponed,
    Sent,
    NotSent,
    Deleted
}

/// <summary>
/// Message payload type discriminators. Only these two values are supported
/// by this external API.
/// </summary>
public static class OzMessagePayloadTypes
{
    /// <summary>
    /// Payload discriminators are lowercase wire strings.
    /// </summary>
    public const string Text = "text";
    public const string Binary = "binary";
}
