/*
 * Extends the address composer with a target connection name, chosen through a connection combo
 * box and grouped under "To" with the inherited recipient address.
 */
namespace Ozeki {
    [OzA_NiceTypeName("Message composer", Plural = "Messages")]
	[OzA_Icon("OzIcon_postal_service/010-letter-3.svg")]
	[OzA_FormHeader(
		DescriptionLabel = "Please set the recipient address, compose your message and select the connection you wish to send it to!"
	)]
	public class OzContentWithToConnection : OzContentWithToAddress {
		/// <summary>
		/// Order -10 is lower than the inherited ToAddress order of 0.
		/// </summary>
		[OzA_Form(
			"ToConnection",
			Label = "Connection",
			GroupBox = "To",
			TabPage = "General",
			Order = -10,
			Type = typeof(OzGPC_ComboBox_Connection_ForRouteSelection)
		)]
		public string ToConnection { get; set; }
	}
}
