/*
 * Holds how the To address of each downloaded e-mail is chosen: a semicolon-separated default
 * recipient list, plus check boxes for taking the address from the subject line or from the To and
 * CC fields. All three are serialized data members in the Recipient group.
 */
namespace Ozeki;

[global::System.Runtime.Serialization.DataContract(Namespace = "Ozeki", Name = "OzConf_EmailClient_Recipient")]
public class OzConf_EmailClient_Recipient : OzManagedItem
{
	private const string groupBox = "Recipient";

	private const string tabPage = "General";

	[OzA_Form("POP3DefaultRecipient", Label = "Default recipient(s)", LabelPosition = OzA.LabelPosition.None, Type = typeof(OzGPC_TextArea), TabPage = "General", GroupBox = "Recipient", GroupBoxHidden = true, Description = "Select the way the message To address is setup for each downloaded e-mail", Popup = "Separate entries with a semicolon")]
	[global::System.Runtime.Serialization.DataMember]
	public string DefaultRecipient { get; set; }

	/// <summary>
	/// The label is empty, so the check box text comes from After.
	/// </summary>
	[OzA_Form("POP3RecipientInSubjectLine", Label = "", LabelPosition = OzA.LabelPosition.None, Type = typeof(OzGPC_CheckBox), TabPage = "General", GroupBox = "Recipient", After = "Use address in the subject line")]
	[global::System.Runtime.Serialization.DataMember]
	public bool UseRecipientInEmailSubject { get; set; }

	[OzA_Form("POP3RecipientInTo", Label = "", LabelPosition = OzA.LabelPosition.None, Type = typeof(OzGPC_CheckBox), TabPage = "General", GroupBox = "Recipient", After = "Use address of the e-mail To,CC fields")]
	[global::System.Runtime.Serialization.DataMember]
	public bool UseRecipientInEmailTo { get; set; }

	/// <summary>
	/// New instances take addresses from the To and CC fields, while the subject-line option starts
	/// false and DefaultRecipient starts null.
	/// </summary>
	public OzConf_EmailClient_Recipient()
	{
		UseRecipientInEmailTo = true;
	}
}
