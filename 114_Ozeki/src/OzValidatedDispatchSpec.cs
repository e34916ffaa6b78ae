/*
 * Immutable value grouping a dispatch's addresses, content, timing, client reference and webhook
 * URL.
 */
using System;

namespace Ozeki;

/// <summary>
/// DataCoding is nullable, so "not set" stays distinct from a coding value of zero.
/// </summary>
public readonly record struct OzValidatedDispatchSpec(
	string From,
	string To,
	string Type,
	string Content,
	string HexContent,
	string UserDataHeader,
	int? DataCoding,
	DateTimeOffset CreatedAt,
	DateTimeOffset ScheduledAt,
	DateTimeOffset ExpiresAt,
	string ClientReference,
	string WebhookUrl);
