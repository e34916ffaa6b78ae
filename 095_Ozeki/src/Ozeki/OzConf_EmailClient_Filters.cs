/*
 * Holds three semicolon-separated text settings for filtering e-mail by sender address, recipient
 * address and subject keyword. Each is a serialized data member described for a form text area in
 * the Filters group on the General tab.
 */
namespace Ozeki;

[global::System.Runtime.Serialization.DataContract(Namespace = "Ozeki", Name = "OzConf_EmailClient_Filters")]
public class OzConf_EmailClient_Filters : OzManagedItem
{
	private const string groupBox = "Filters";

	private const string tabPage = "General";

	/// <summary>
	/// Only this first member carries the group's Description and GroupBoxHidden flag, and the
	/// other two entries join the same group without them. All three stay null until set, since no
	/// constructor assigns a default.
	/// </summary>
	[OzA_Form("FilterFromEmailAddress", Label = "From e-mail address(es)", LabelPosition = OzA.LabelPosition.None, Type = typeof(OzGPC_TextArea), TabPage = "General", GroupBox = "Filters", GroupBoxHidden = true, Description = "E-mail messages that match the specified conditions will be forwarded as SMS.", Popup = "Separate entries with a semicolon")]
	[global::System.Runtime.Serialization.DataMember]
	public string FilterFromEmailAddresses { get; set; }

	[OzA_Form("FilterToEmailAddress", Label = "To e-mail address(es)", LabelPosition = OzA.LabelPosition.None, Type = typeof(OzGPC_TextArea), TabPage = "General", GroupBox = "Filters", Popup = "Separate entries with a semicolon")]
	[global::System.Runtime.Serialization.DataMember]
	public string FilterToEmailAddresses { get; set; }

	[OzA_Form("Filter subject", Label = "Keyword(s) in subject", LabelPosition = OzA.LabelPosition.None, Type = typeof(OzGPC_TextArea), TabPage = "General", GroupBox = "Filters", Popup = "Separate entries with a semicolon")]
	[global::System.Runtime.Serialization.DataMember]
	public string FilterKeywordsInSubject { get; set; }
}
