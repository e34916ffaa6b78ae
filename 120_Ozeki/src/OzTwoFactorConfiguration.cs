/*
 * Serializable two-factor settings with one optional record per token provider (authenticator,
 * email, phone number); null means that provider has no record.
 */
using System.Runtime.Serialization;

namespace Ozeki;

[DataContract(Name = "OzTwoFactorConfiguration", Namespace = "Ozeki")]
public sealed class OzTwoFactorConfiguration {
	[DataMember]
	public OzTwoFactorTokenProviderRecordAuthenticator? Authenticator { get; set; }

	[DataMember]
	public OzTwoFactorTokenProviderRecordEmail? Email { get; set; }

	[DataMember]
	public OzTwoFactorTokenProviderRecordPhoneNumber? PhoneNumber { get; set; }
}
