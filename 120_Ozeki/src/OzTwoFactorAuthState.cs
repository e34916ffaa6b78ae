/*
 * Serializable two-factor state: a failed-attempt counter, a failed-attempt log and
 * remembered-device tokens keyed by string.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki;

[DataContract(Name = "OzTwoFactorAuthState", Namespace = "Ozeki")]
public sealed class OzTwoFactorAuthState {
	[DataMember]
	public int RecentFailedAttempts { get; set; }

	/// <summary>
	/// New instances start with empty collections, but DataContractSerializer skips initializers,
	/// so deserialized data may leave them null.
	/// </summary>
	[DataMember]
	public List<OzTwoFactorFailedAttemptRecord> FailedAttemptLog { get; set; } = [];

	[DataMember]
	public Dictionary<string, OzTwoFactorRememberDeviceTokenRecord> RememberDeviceTokens { get; set; } = [];
}
