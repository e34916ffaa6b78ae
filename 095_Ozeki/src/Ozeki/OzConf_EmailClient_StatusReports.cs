/*
 * Holds four check-box flags choosing which delivery events are reported back to the sender
 * address: accepted for delivery, rejected, delivered and delivery failed. Each is a serialized
 * data member in the Status reports group on the General tab.
 */
namespace Ozeki;

[global::System.Runtime.Serialization.DataContract(Namespace = "Ozeki", Name = "OzConf_EmailClient_StatusReports")]
public class OzConf_EmailClient_StatusReports : OzManagedItem
{
	private const string groupBox = "Status reports";

	private const string tabPage = "General";

	/// <summary>
	/// The first flag carries the group's Description and hides the group box. The visible text of
	/// each box comes from After, with Label left empty.
	/// </summary>
	[OzA_Form("POP3ReportSubmitAccepted", Description = "Status reports can be returned to the sender address about message delivery events. Select which events should be reported.", Label = "", LabelPosition = OzA.LabelPosition.None, Type = typeof(OzGPC_CheckBox), TabPage = "General", GroupBox = "Status reports", GroupBoxHidden = true, After = "Report if the message was accepted for delivery")]
	[global::System.Runtime.Serialization.DataMember]
	public bool ReportSubmitAccepted { get; set; }

	[OzA_Form("POP3ReportSubmitRejected", Label = "", LabelPosition = OzA.LabelPosition.None, Type = typeof(OzGPC_CheckBox), TabPage = "General", GroupBox = "Status reports", After = "Report if the message was not accepted for delivery")]
	[global::System.Runtime.Serialization.DataMember]
	public bool ReportSubmitRejected { get; set; }

	[OzA_Form("POP3ReportDelivered", Label = "", LabelPosition = OzA.LabelPosition.None, Type = typeof(OzGPC_CheckBox), TabPage = "General", GroupBox = "Status reports", After = "Report if the message was delivered to the recipient")]
	[global::System.Runtime.Serialization.DataMember]
	public bool ReportDelivered { get; set; }

	/// <summary>
	/// No constructor sets these flags, so all four start false and no event is reported until one
	/// is enabled.
	/// </summary>
	[OzA_Form("POP3ReportDeliveryError", Label = "", LabelPosition = OzA.LabelPosition.None, Type = typeof(OzGPC_CheckBox), TabPage = "General", GroupBox = "Status reports", After = "Report if the message delivery failed")]
	[global::System.Runtime.Serialization.DataMember]
	public bool ReportDeliveryError { get; set; }
}
