/*
 * Holds the SVG file names of PBX icons as constants, one for each extension type, authentication
 * provider, service and desktop entry.
 */
namespace Ozeki
{
	/// <summary>
	/// Contains the resource names of PBX icons.
	/// </summary>
	public class OzIcon_Pbx
	{
		/// <summary>
		/// Being const, each value is compiled into the code that uses it, so renaming a file means
		/// rebuilding those callers.
		/// </summary>
		public const string Blacklist = "oz-list-icon.svg";

		public const string AuthProvider_Sip = "ozauthentication-provider-sip.svg";

		public const string CallQueue_TypeIcon = "oz-callqueue-extension.svg";

		public const string ConferenceCall_TypeIcon = "oz-conference-call-extension.svg";

		public const string EchoTest_TypeIcon = "oz-echo-test-extension.svg";

		public const string IvrExtension_TypeIcon = "oz-ivr-extension.svg";

		public const string OutsideLines_TypeIcon = "oz-outside-line-icon.svg";

		public const string PbxExtension_TypeIcon = "ozpbx-extension-type-icon.svg";

		public const string PbxService = "oz-pbxservice-icon.svg";

		public const string PhoneSystem_Desktop = "ozphone-system-desktop.svg";

		public const string RingGroup_TypeIcon = "ozring-group-extension.svg";

		public const string SipExtension_TypeIcon = "ozsip-phone-type-icon.svg";

		/// <summary>
		/// Smaller variant of the SIP phone type icon above, kept under its own name.
		/// </summary>
		public const string SipExtension_TypeIcon_Mini = "ozsip-phone-type-icon-mini.svg";

		public const string Voicemail_TypeIcon = "oz-voicemail-extension.svg";
	}
}
