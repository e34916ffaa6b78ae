/*
 * Defines a message composer form model with recipient address, optional sender address and
 * message content; OzA_Form attributes place each field in a named group box and tab.
 */
namespace Ozeki;

[OzA_NiceTypeName("Message composer", Plural = "Messages")]
[OzA_Icon("OzIcon_postal_service/010-letter-3.svg")]
[OzA_FormHeader(
	DescriptionLabel = "Please enter the recipient address and compose you message. Once you are ready click OK to send it!"
)]
public class OzContentWithToAddress : OzManagedItem {
	[OzA_Form(
		"ToAddress",
		Label = "Address",
		GroupBox = "To",
		TabPage = "General",
		CSSStyle = "width: 230px;",
		Order = 0
	)]
	public string ToAddress { get; set; }

	/// <summary>
	/// FromAddress is on the Advanced tab, away from the General-tab recipient, and its description
	/// warns that connections may ignore it.
	/// </summary>
	[OzA_Form(
		"FromAddress",
		Label = "Address",
		Description = "You may specify a sender address for this message. Please note that not all connections are capable of setting a custom sender ID, so this value might be ignored.",
		GroupBox = "From",
		TabPage = "Advanced",
		Order = 30
	)]
	public string FromAddress { get; set; }

	/// <summary>
	/// Content is the only property with a validator here, so an empty message is rejected while
	/// either address may be left blank.
	/// </summary>
	[OzA_Validator(typeof(OzValidator_NotEmpty))]
	[OzA_Form("Message", Order = 40)]
	public OzContent Content { get; set; }
}
