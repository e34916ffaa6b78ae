/*
 * Immutable value pairing a delivery status and its description with its update time.
 */
using System;

namespace Ozeki;

public readonly record struct OzDeliveryStatusMetadata(string Status, string StatusDescription, DateTimeOffset UpdatedAt);
