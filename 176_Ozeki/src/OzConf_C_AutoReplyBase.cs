/*
 * Base configuration for auto-reply connections, holding one persisted flag, UseRoutingTable, that
 * is edited as a checkbox.
 */
namespace Ozeki
{
	using global::System.Runtime.Serialization;

	[OzA_NiceTypeName("Autoreply base")]
	[System.Runtime.Serialization.DataContract(Name = "OzConf_C_AutoReplyBase", Namespace = "Ozeki")]
	public class OzConf_C_AutoReplyBase : OzConf_C
	{
		protected const string TABPAGE_ADVANCED = "Advanced";

		protected const string GROUPBOX_AUTOREPLY = "Autoreply";

		/// <summary>
		/// DataMember makes the flag persist with the configuration. Its default of false leaves
		/// the checkbox unchecked.
		/// </summary>
		[OzA_Form("UseRoutingTable", Label = "", LabelPosition = OzA.LabelPosition.Before, After = "Use routing table for replies", Type = typeof(OzGPC_CheckBox), Description = "By default response messages are sent through the same route where the original message came in. You may prevent this behaviour and switch to the routing table by checking the following checkbox.", TabPage = "Advanced", GroupBox = "Routing", GroupBoxHidden = true)]
		[DataMember]
		public bool UseRoutingTable
		{
			get;
			set;
		}
	}
}
